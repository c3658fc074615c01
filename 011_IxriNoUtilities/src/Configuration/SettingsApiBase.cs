using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;


namespace IxriNo.Utilities.Configuration
{
	/// <summary>
	/// Base class for the settings API, storing loosely typed values that are accessed through strongly typed methods.
	/// </summary>
	public abstract class SettingsApiBase : ISettingsApi
	{
		private readonly object mSettingsLock = new object();
		/// <summary>
		/// Keys ignore case, so "Video:Width" and "video:width" refer to the same setting.
		/// </summary>
		private readonly Dictionary<string, object> mSettings = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// A path is one or more names made of letters, digits and underscores, joined by '.' or
		/// ':'. For example "ui:window.width" matches, but "ui::width" and "" do not. Only ':'
		/// creates a nested category in the JSON output.
		/// </summary>
		private static readonly Regex cSettingPathRegex = new Regex(@"^(?:[a-z0-9_]+[\.:])*[a-z0-9_]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		private static readonly MethodInfo cEnumerableCastMethod = typeof(Enumerable).GetMethod(nameof(Enumerable.Cast), BindingFlags.Static | BindingFlags.Public)!;
		private static readonly MethodInfo cEnumerableToListMethod = typeof(Enumerable).GetMethod(nameof(Enumerable.ToList), BindingFlags.Static | BindingFlags.Public)!;
		private static readonly MethodInfo cEnumerableToArrayMethod = typeof(Enumerable).GetMethod(nameof(Enumerable.ToArray), BindingFlags.Static | BindingFlags.Public)!;



		/// <inheritdoc />
		public abstract void Save();

		/// <summary>
		/// Triggered when a setting's value is changed.
		/// </summary>
		public event EventHandler<SettingEventArgs>? SettingValueChanged;


		/// <inheritdoc />
		public TSettingType GetSetting<TSettingType>(string settingPath, TSettingType defaultValue = default(TSettingType)!)
		{
			if (TryGetSetting(settingPath, out TSettingType? value))
			{
				return value;
			}

			return defaultValue;
		}

		/// <inheritdoc />
		public TSettingType GetSetting<TSettingType>(string settingPath, Func<TSettingType> defaultValueDelegate, bool saveBack = true)
		{
			if (defaultValueDelegate == null)
			{
				throw new ArgumentNullException(nameof(defaultValueDelegate));
			}

			if (TryGetSetting(settingPath, out TSettingType? value))
			{
				return value;
			}

			// The default factory only runs on a miss. Saving its result back means a later call
			// returns the same value without calling the factory again.
			value = defaultValueDelegate.Invoke();

			if (saveBack)
			{
				SetSetting(settingPath, value);
			}

			return value;
		}

		private bool TryGetSetting<TSettingType>(string settingPath, [NotNullWhen(true)] out TSettingType? result)
		{
			string settingKey = GetSettingKey(settingPath);
			object? settingValue;

			lock (mSettingsLock)
			{
				// A stored null counts as missing, so the caller receives the default value.
				if (!mSettings.TryGetValue(settingKey, out settingValue) || (settingValue == null))
				{
					result = default!;
					return false;
				}
			}

			if (settingValue is TSettingType typedSettingValue)
			{
				result = typedSettingValue;
			}
			else if ((typeof(TSettingType) != typeof(string)) && typeof(IEnumerable).IsAssignableFrom(typeof(TSettingType)))
			{
				// Collection conversion is needed because values loaded from JSON arrive as
				// List<object>.
				result = ConvertSettingCollection<TSettingType>(settingValue);
			}
			else
			{
				// Loaded numbers are long or double. This converts them to the requested type, for
				// example a long 5 to int 5, and it throws when the value does not fit.
				result = (TSettingType)Convert.ChangeType(settingValue, typeof(TSettingType), CultureInfo.InvariantCulture);
			}

			return true;
		}

		private static TSettingCollectionType ConvertSettingCollection<TSettingCollectionType>(object settingValue)
		{
			Type collectionValueType = typeof(object);

			if (typeof(TSettingCollectionType).IsGenericType)
			{
				// For generic collections the first type argument is taken as the element type,
				// for example int in List<int>.
				collectionValueType = typeof(TSettingCollectionType).GetGenericArguments().First();
			}
			else if (typeof(TSettingCollectionType).IsArray)
			{
				collectionValueType = typeof(TSettingCollectionType).GetElementType()!;
			}

			if (collectionValueType == null)
			{
				throw new InvalidOperationException("Unexpectedly can't decide value type for collection of type " + typeof(TSettingCollectionType).Name);
			}

			// This method of converting will work for any type that can potentially hold multiple values, not just collection types. That is, even if a just a single
			// value is needed during conversion, it will still work via the extra cases below.

			IEnumerable<object> castValues;

			if (settingValue is IEnumerable<object> genericObjectCollection)
			{
				castValues = genericObjectCollection.Select(sv => Convert.ChangeType(sv, collectionValueType, CultureInfo.InvariantCulture));
			}
			else if (settingValue is IEnumerable objectCollection)
			{
				castValues = objectCollection.OfType<object>().Select(sv => Convert.ChangeType(sv, collectionValueType, CultureInfo.InvariantCulture));
			}
			else
			{
				// A single stored value becomes a one-element collection, for example 7 read as
				// int[] gives [7].
				castValues = new[] { Convert.ChangeType(settingValue, collectionValueType, CultureInfo.InvariantCulture) };
			}

			// Need to cast the collection to Enumerable<collectionValueType> so it can be converted to the desired collection type
			object typedEnumerableCollection = cEnumerableCastMethod.MakeGenericMethod(collectionValueType).Invoke(null, new object[] { castValues })!;

			// Return the settings collection in the desired form

			if (typeof(TSettingCollectionType).IsAssignableFrom(typeof(List<>).MakeGenericType(collectionValueType)))
			{
				return (TSettingCollectionType)cEnumerableToListMethod.MakeGenericMethod(collectionValueType).Invoke(null, new object[] { typedEnumerableCollection })!;
			}
			else if (typeof(TSettingCollectionType).IsArray)
			{
				return (TSettingCollectionType)cEnumerableToArrayMethod.MakeGenericMethod(collectionValueType).Invoke(null, new object[] { typedEnumerableCollection })!;
			}
			else
			{
				throw new NotSupportedException("Cannot convert setting value to " + typeof(TSettingCollectionType).Name);
			}
		}

		/// <inheritdoc />
		public void SetSetting<TSettingType>(string settingPath, TSettingType settingValue)
		{
			string settingKey = GetSettingKey(settingPath);

			lock (mSettingsLock)
			{
				// An equal value is left as it is and raises no change event.
				if (mSettings.TryGetValue(settingKey, out object? existingValue) && object.Equals(existingValue, settingValue))
				{
					return;     // No change
				}

				mSettings[settingKey] = settingValue!;
			}

			// The event is raised outside the lock, so handlers can read or write settings without
			// deadlocking.
			SettingValueChanged?.Invoke(this, new SettingEventArgs(settingPath));
		}

		/// <summary>
		/// Sets the value for a setting, or deletes that setting if the value is the default value for its type.
		/// </summary>
		/// <typeparam name="TSettingType">
		/// Type of value for the setting.
		/// </typeparam>
		/// <param name="settingPath">
		/// Path or name of the setting.
		/// </param>
		/// <param name="settingValue">
		/// Value to set for the setting.
		/// </param>
		/// <param name="defaultValue">
		/// Explicit default value to compare against. If not specified, default(<typeparamref name="TSettingType"/>) value will be used. Null means the setting
		/// will be deleted if <paramref name="settingValue"/> is set to null.
		/// </param>
		protected void SetSettingOrDeleteIfDefault<TSettingType>(string settingPath, TSettingType settingValue, TSettingType defaultValue = default!)
		{
			// The comparison uses the type's equality, so with no explicit default an int of 0 or
			// a null reference deletes the setting.
			if (EqualityComparer<TSettingType>.Default.Equals(settingValue, defaultValue))
			{
				DeleteSetting(settingPath);
			}
			else
			{
				SetSetting(settingPath, settingValue);
			}
		}


		/// <inheritdoc />
		public void DeleteSetting(string settingPath)
		{
			string settingKey = GetSettingKey(settingPath);

			lock (mSettingsLock)
			{
				// Deleting raises no SettingValueChanged event, and removing an absent key does
				// nothing.
				mSettings.Remove(settingKey);
			}
		}


		private static string GetSettingKey(string settingPath)
		{
			// Every read, write and delete goes through this check, so an invalid path always
			// throws ArgumentException.
			if (settingPath == null || !cSettingPathRegex.IsMatch(settingPath))
			{
				throw new ArgumentException("Invalid setting path '" + settingPath + "'", nameof(settingPath));
			}

			return settingPath;
		}


		/// <summary>
		/// Serialises the current settings to a JSON format and writes this to the specified <see cref="Stream"/> instance.
		/// </summary>
		/// <param name="jsonStream">
		/// <see cref="Stream"/> to write the JSON data to.
		/// </param>
		protected void SerialiseAsJson(Stream jsonStream)
		{
			if (jsonStream == null)
			{
				throw new ArgumentNullException(nameof(jsonStream));
			}

			// The lock ensures that no changes happen to the settings while the serialisation process is underway.
			lock (mSettingsLock)
			{
				// The order in which settings are stored internally is currently unpredictable because it's a dictionary, but when this data is serialised to JSON, we want
				// to preserve the more human readable structure corresponding to the categories and setting names. Therefore, the data is sorted first by setting category,
				// then by setting name.

				var sortedSettings = mSettings.OrderBy(k => k.Key, SettingKeyComparer.Instance);

				IReadOnlyList<string> prevCategories = Array.Empty<string>();

				using (Utf8JsonWriter writer = new Utf8JsonWriter(jsonStream, new JsonWriterOptions { Indented = true }))
				{
					writer.WriteStartObject();

					foreach (KeyValuePair<string, object> setting in sortedSettings)
					{
						// Categories are separated by colons.
						// For example, "playSettings:videoSettings:audio" consists of the categories ["playSettings", "videoSettings"] and setting name "audio".
						//
						// To output a hierarchal object structure, need to determine which categories and/or settings have been added since the previous setting.

						// Extract this setting's categories into a container for easy comparison to previous setting
						List<string> curCategories = new List<string>(4);

						int settingCategoryStartIndex = 0;
						int settingCategoryEndIndex = setting.Key.IndexOf(':');

						// The condition also stops at a ':' at position 0. A '.' never splits a
						// name, so "a.b" stays a single property.
						while (settingCategoryEndIndex > settingCategoryStartIndex)
						{
							curCategories.Add(setting.Key.Substring(settingCategoryStartIndex, settingCategoryEndIndex - settingCategoryStartIndex));

							settingCategoryStartIndex = settingCategoryEndIndex + 1;
							settingCategoryEndIndex = setting.Key.IndexOf(':', settingCategoryStartIndex);
						}

						string curSettingName = setting.Key.Substring(settingCategoryStartIndex);

						// Find common ancester categories with the previous setting, if any
						int commonAncesterCount = 0;

						// Counts the leading categories shared with the previous key. For example
						// "a:b:x" after "a:c:y" shares one category, so "c" is closed and "b" is
						// opened.
						for (int categoryIndex = 0; categoryIndex < prevCategories.Count; categoryIndex++)
						{
							if ((curCategories.Count > categoryIndex) && string.Equals(prevCategories[categoryIndex], curCategories[categoryIndex], StringComparison.InvariantCultureIgnoreCase))
							{
								commonAncesterCount++;
							}
							else
							{
								break;
							}
						}

						// Close any previous setting categories that are not ancesters of the current setting
						for (int categoryIndex = prevCategories.Count; categoryIndex > commonAncesterCount; categoryIndex--)
						{
							writer.WriteEndObject();
						}

						// Open any categories that are new compared to the last setting
						for (int categoryIndex = commonAncesterCount; categoryIndex < curCategories.Count; categoryIndex++)
						{
							writer.WriteStartObject(curCategories[categoryIndex]);
						}

						prevCategories = curCategories;

						// An unsupported value type writes nothing at all, not even its property
						// name, and is only traced.
						if (!WriteSettingToJson(writer, curSettingName, setting.Value))
						{
							Trace.WriteLine("Warning: Failed to serialise unsupported setting type to JSON. Path: " + setting.Key + ", Type: " + setting.Value.GetType().Name);
						}
					}

					// Close any open but no longer needed categories
					for (int categoryIndex = prevCategories.Count; categoryIndex > 0; categoryIndex--)
					{
						writer.WriteEndObject();
					}

					writer.WriteEndObject();
				}
			}
		}

		private static bool WriteSettingToJson(Utf8JsonWriter writer, string settingName, object value)
		{
			if (value is ushort ushortValue)
			{
				writer.WriteNumber(settingName, ushortValue);
				return true;
			}

			if (value is short shortValue)
			{
				writer.WriteNumber(settingName, shortValue);
				return true;
			}

			if (value is int intValue)
			{
				writer.WriteNumber(settingName, intValue);
				return true;
			}

			if (value is uint uintValue)
			{
				writer.WriteNumber(settingName, uintValue);
				return true;
			}

			if (value is long longValue)
			{
				writer.WriteNumber(settingName, longValue);
				return true;
			}

			if (value is ulong ulongValue)
			{
				writer.WriteNumber(settingName, ulongValue);
				return true;
			}

			if (value is float floatValue)
			{
				writer.WriteNumber(settingName, floatValue);
				return true;
			}

			if (value is double doubleValue)
			{
				writer.WriteNumber(settingName, doubleValue);
				return true;
			}

			if (value is string stringValue)
			{
				writer.WriteString(settingName, stringValue);
				return true;
			}

			if (value is bool boolValue)
			{
				writer.WriteBoolean(settingName, boolValue);
				return true;
			}

			if (value is IEnumerable enumerableValue)
			{
				writer.WriteStartArray(settingName);

				// Elements of any other type, including null, are dropped silently from the array.
				foreach (object? enumValue in enumerableValue)
				{
					if (enumValue is ushort enumUshortValue)
					{
						writer.WriteNumberValue(enumUshortValue);
					}
					else if (enumValue is short enumShortValue)
					{
						writer.WriteNumberValue(enumShortValue);
					}
					else if (enumValue is int enumIntValue)
					{
						writer.WriteNumberValue(enumIntValue);
					}
					else if (enumValue is uint enumUintValue)
					{
						writer.WriteNumberValue(enumUintValue);
					}
					else if (enumValue is long enumLongValue)
					{
						writer.WriteNumberValue(enumLongValue);
					}
					else if (enumValue is ulong enumUlongValue)
					{
						writer.WriteNumberValue(enumUlongValue);
					}
					else if (enumValue is float enumFloatValue)
					{
						writer.WriteNumberValue(enumFloatValue);
					}
					else if (enumValue is double enumDoubleValue)
					{
						writer.WriteNumberValue(enumDoubleValue);
					}
					else if (enumValue is string enumStringValue)
					{
						writer.WriteStringValue(enumStringValue);
					}
					else if (enumValue is bool enumBoolValue)
					{
						writer.WriteBooleanValue(enumBoolValue);
					}
				}

				writer.WriteEndArray();

				return true;
			}

			// Null values are skipped and no property is written, so they do not survive a save
			// and reload.
			if (value == null)
			{
				// Used as a marker to store nulls, which might be valid extension values
				return true;
			}

			return false;
		}


		/// <summary>
		/// Deserialises settings from JSON encoded data via the specified <see cref="Stream"/> instance.
		/// </summary>
		/// <param name="jsonStream">
		/// <see cref="Stream"/> to load the JSON encoded data from.
		/// </param>
		/// <param name="merge">
		/// Determines whether the settings loaded should be merged with existing settings. When <c>false</c> all existing settings are restored to default.
		/// </param>
		protected void DeserialiseFromJson(Stream jsonStream, bool merge = false)
		{
			if (jsonStream == null)
			{
				throw new ArgumentNullException(nameof(jsonStream));
			}

			// The lock ensures that no changes happen to the settings while the deserialisation process is underway.
			lock (mSettingsLock)
			{
				if (!merge)
				{
					mSettings.Clear();
				}

				// The whole stream is read into memory at once, which needs a seekable stream that
				// reports its Length.
				byte[] byteData = new byte[jsonStream.Length];
				jsonStream.Read(byteData, 0, byteData.Length);

				Utf8JsonReader reader = new Utf8JsonReader(byteData);
				List<string> settingCategories = new List<string>(4);
				string? currentSettingName = null;
				List<object>? currentSettingArray = null;

				while (reader.Read())
				{
					switch (reader.TokenType)
					{
						case JsonTokenType.StartObject:
						{
							// A property whose value is an object turns into a category, for
							// example {"a":{"b":1}} is stored under "a:b".
							if (currentSettingName != null)
							{
								// The current setting name becomes a category since it contains one or more nested settings.
								settingCategories.Add(currentSettingName);
							}

							if (currentSettingArray != null)
							{
								throw new InvalidOperationException("Settings API does not support objects nested in arrays at this time");
							}

							currentSettingName = null;

							break;
						}
						case JsonTokenType.EndObject:
						{
							if (settingCategories.Count > 0)
							{
								settingCategories.RemoveAt(settingCategories.Count - 1);
							}

							currentSettingName = null;
							break;
						}
						case JsonTokenType.PropertyName:
						{
							currentSettingName = reader.GetString();
							break;
						}
						case JsonTokenType.String:
						{
							if (currentSettingArray != null)
							{
								currentSettingArray.Add(reader.GetString()!);
							}
							else if (currentSettingName != null)
							{
								SetSetting(GetFullSettingPath(settingCategories, currentSettingName), reader.GetString());
								currentSettingName = null;
							}

							break;
						}
						case JsonTokenType.Number:
						{
							if (currentSettingArray != null)
							{
								// Whole numbers load as long, and any other number loads as
								// double.
								currentSettingArray.Add(reader.TryGetInt64(out long arrayLongValue) ? (object)arrayLongValue : reader.GetDouble());
							}
							else if (currentSettingName != null)
							{
								SetSetting(GetFullSettingPath(settingCategories, currentSettingName), reader.TryGetInt64(out long settingLongValue) ? (object)settingLongValue : reader.GetDouble());
								currentSettingName = null;
							}

							break;
						}
						case JsonTokenType.True:
						{
							if (currentSettingArray != null)
							{
								currentSettingArray.Add(true);
							}
							else if (currentSettingName != null)
							{
								SetSetting(GetFullSettingPath(settingCategories, currentSettingName), true);
								currentSettingName = null;
							}
							break;
						}
						case JsonTokenType.False:
						{
							if (currentSettingArray != null)
							{
								currentSettingArray.Add(false);
							}
							else if (currentSettingName != null)
							{
								SetSetting(GetFullSettingPath(settingCategories, currentSettingName), false);
								currentSettingName = null;
							}
							break;
						}
						case JsonTokenType.StartArray:
						{
							// Only one array level is tracked, so a nested array replaces the
							// outer list.
							currentSettingArray = new List<object>();
							break;
						}
						case JsonTokenType.EndArray:
						{
							// A top-level array has no property name, so GetSettingKey rejects the
							// null path and throws.
							SetSetting(GetFullSettingPath(settingCategories, currentSettingName!), currentSettingArray);
							currentSettingName = null;
							currentSettingArray = null;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs structural validation of the JSON encoded data provided via the specified <see cref="Stream"/> instance.
		/// </summary>
		/// <param name="jsonStream">
		/// <see cref="Stream"/> to read settings file data from.
		/// </param>
		/// <returns>
		/// Returns a value indicating whether or not the settings data is structurally valid JSON.
		/// </returns>
		protected static bool ValidateJson(Stream jsonStream)
		{
			if (jsonStream == null)
			{
				throw new ArgumentNullException(nameof(jsonStream));
			}

			try
			{
				byte[] byteData = new byte[jsonStream.Length];
				jsonStream.Read(byteData, 0, byteData.Length);

				Utf8JsonReader reader = new Utf8JsonReader(byteData);

				// Read then TrySkip walks past the first complete value. Data after that value is
				// not checked.
				return reader.Read() && reader.TrySkip();
			}
			catch
			{
			}

			return false;
		}


		private static string GetFullSettingPath(IReadOnlyList<string> categories, string settingName)
		{
			if (categories.Count == 0)
			{
				return settingName;
			}

			return string.Join(":", categories) + ":" + settingName;
		}


		// Orders a collection of setting keys using the rules:
		//
		//	1) A name without a category comes before one with a category.
		//		eg. "foo" preceeds both "foo:bar" and "foo:baz".
		//	2) If the names are categorised, compare categories before name.
		//		eg. "foo1:baz" preceeds "foo2:bar".
		//	3) If the names are categorised, but the categories are equal, compare the names.
		//		eg. "foo1:bar" preceeds "foo1:baz".
		private class SettingKeyComparer : IComparer<string>
		{
			/// <summary>
			/// Each access creates a new comparer instance, since it holds no state.
			/// </summary>
			public static SettingKeyComparer Instance { get => new SettingKeyComparer(); }


			public int Compare(string? x, string? y)
			{
				if ((x == null) && (y == null))
				{
					return 0;
				}

				if (x == null)
				{
					return -1;
				}

				if (y == null)
				{
					return 1;
				}

				int xAtEnd = 0;
				int yAtEnd = 0;

				int getNextX = x.IndexOf(':');
				int getNextY = y.IndexOf(':');

				// A ':' at index 0 does not count as a category separator here.
				while ((getNextX > 0) && (getNextY > 0))
				{
					string xCategory = x.Substring(xAtEnd, getNextX - xAtEnd);
					string yCategory = y.Substring(yAtEnd, getNextY - yAtEnd);

					int categoryCompare = StringComparer.InvariantCultureIgnoreCase.Compare(xCategory, yCategory);

					if (categoryCompare != 0)
					{
						// Condition 2) If the categories don't match return ordering based on categories alone.

						return categoryCompare;
					}

					xAtEnd = getNextX + 1;
					yAtEnd = getNextY + 1;

					getNextX = x.IndexOf(':', xAtEnd);
					getNextY = y.IndexOf(':', yAtEnd);
				}

				// Condition 1: x still has categories while y has reached its name, so y sorts
				// first.
				if (getNextX > 0)
				{
					// Condition 1)

					return 1;
				}

				if (getNextY > 0)
				{
					// Condition 1)

					return -1;
				}

				// Condition 3) Both settings in the same category so return ordering based on names alone.

				string xName = x.Substring(xAtEnd);
				string yName = y.Substring(yAtEnd);

				return StringComparer.InvariantCultureIgnoreCase.Compare(xName, yName);
			}
		}
	}
}
