/*
 * Identifies a package by category, optional subcategory, optional version and name, and validates
 * the text parts on every assignment. From these parts it derives a cache path, a '~'-joined
 * string key, and case-insensitive equality.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using IxriNo.Utilities.Extensions;

namespace IxriNo.Backend
{
	public class Package
	{
		private string name;
		private string category;
		private string subCategory;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// Rejects null and any character other than letters, digits, parentheses, square
				// brackets, dash, period, underscore and space. An empty string also fails,
				// because the pattern needs at least one character.
				if (value == null || !ValidatePackageString(value))
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The name must only contain alphanumerics, spaces, brackets, square brackets, dashes and periods. Found '{0}'", value), "Name");
				}
				name = value;
			}
		}

		public string Category
		{
			get
			{
				return category;
			}
			set
			{
				if (value == null || !ValidatePackageString(value))
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The name category only contain alphanumerics, spaces, brackets, square brackets, dashes and periods. Found '{0}'", value), "Category");
				}
				category = value;
			}
		}

		public string SubCategory
		{
			get
			{
				return subCategory;
			}
			set
			{
				// Unlike Name and Category, this setter accepts null, which means there is no
				// subcategory.
				if (value != null && !ValidatePackageString(value))
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The name subcategory only contain alphanumerics, spaces, brackets, square brackets, dashes and periods. Found '{0}'", value), "SubCategory");
				}
				subCategory = value;
			}
		}

		public Version Version
		{
			get;
			set;
		}

		public Package(string name, string category, string subCategory = null, Version version = null)
		{
			if (name == null || category == null)
			{
				throw new ArgumentNullException();
			}

			// Assigning through the properties applies the same validation as any later setter
			// call.
			Name = name;
			Category = category;
			SubCategory = subCategory;
			Version = version;
		}

		/// <summary>
		/// Joins the cache directory, the category, the subcategory if set, the version if set, and
		/// the name. For example, cache, tools, no subcategory, 1.2 and pkg give
		/// cache/tools/1.2/pkg with the platform separator.
		/// </summary>
		public string GetLocalPath(string cacheDirectory)
		{
			var parts = new List<string>();
			parts.Add(cacheDirectory);
			parts.Add(Category);
			if (SubCategory != null)
			{
				parts.Add(SubCategory);
			}

			if (null != Version)
			{
				parts.Add(Version.ToString());
			}

			parts.Add(Name);

			return Path.Combine(parts.ToArray());
		}

		private bool ValidatePackageString(string value)
		{
			return Regex.IsMatch(value, @"^[a-z0-9\(\)\[\]\-._ ]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		public override bool Equals(object obj)
		{
			var rhs = obj as Package;
			if (rhs != null)
			{
				// Text parts are compared ordinally ignoring case and Version is compared by
				// value, so Tools~1.2~Pkg equals tools~1.2~pkg. A non-Package argument falls back
				// to reference equality.
				if (rhs.Category.EqualsOrdinalIgnoreCase(Category)
					&& ((rhs.SubCategory == null && this.SubCategory == null) || (rhs.SubCategory != null && rhs.SubCategory.EqualsOrdinalIgnoreCase(SubCategory)))
					&& rhs.Version == Version
					&& rhs.Name.EqualsOrdinalIgnoreCase(Name))
				{
					return true;
				}
				return false;
			}

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Hashes the same '~' key case-insensitively, so packages that Equals treats as equal
			// get the same hash.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
		}

		public override string ToString()
		{
			var stringBuilder = new StringBuilder();

			stringBuilder.Append(Category);
			if (this.SubCategory != null)
			{
				stringBuilder.Append('~');
				stringBuilder.Append(SubCategory);
			}
			if (Version != null)
			{
				stringBuilder.Append('~');
				stringBuilder.Append(Version.ToString());
			}
			stringBuilder.Append('~');
			stringBuilder.Append(Name);
			return stringBuilder.ToString();
		}
	}
}
