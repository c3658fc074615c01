/*
 * Holds one application's identity, web links, extended data and its list of channels. AddChannel
 * and RemoveChannel run under one lock. Each builds a new list instead of changing the current
 * one, swaps it into Channels, and raises ChannelListChanged while still holding the lock.
 * GetChannel reads whichever list is current without locking. Channels come from the injected
 * factory, which receives this application so that each channel can fall back to its extended
 * data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxriNo.Utilities.Extensions;

namespace IxriNo.Common.Applications
{
    public class Application : IApplication
    {
        public event EventHandler<ApplicationChannelListChangedEventArgs> ChannelListChanged;

        /// <summary>
        /// Starts as an empty array, so Channels is never null before the first AddChannel. Every
        /// change replaces the reference with a fresh list, and the code never modifies a list
        /// after assigning it, so a list a caller already holds stays as it was.
        /// </summary>
        private IReadOnlyList<IApplicationChannel> mChannels = Array.Empty<IApplicationChannel>();
        /// <summary>
        /// Uses the default case-sensitive comparer, so "Foo" and "foo" can be stored as separate
        /// keys. Reads ignore case and return whichever of them enumeration reaches first.
        /// </summary>
        private Dictionary<string, string> mExtendedData;
        private readonly object mChannelsLock = new object();
        private readonly IApplicationChannelFactory mApplicationChannelFactory;

        public Application(string id, string name, string category, string type, IApplicationChannelFactory applicationChannelFactory)
        {
            Id = id;
            Name = name;
            Category = category;
            Type = type;
            mApplicationChannelFactory = applicationChannelFactory ?? throw new ArgumentNullException(nameof(applicationChannelFactory));
            WebLinks = new Dictionary<string, Uri>();
            mExtendedData = new Dictionary<string, string>();
        }

        public string Id { get; }

        public string Name { get; internal set; }

        public string Category { get; }

        public string Type { get; }

        public string StudioId { get; internal set; }

        public IReadOnlyDictionary<string, Uri> WebLinks { get; private set; }

        public IReadOnlyDictionary<string, string> ExtendedData => mExtendedData;

        public IReadOnlyList<IApplicationChannel> Channels { get => mChannels; private set => mChannels = value; }

        public IApplicationChannel AddChannel(string id, string name)
        {
            lock (mChannelsLock)
            {
                // Duplicates are detected by Id alone. The check runs inside the lock so that two
                // concurrent adds of the same id cannot both pass it.
                if (Channels.Any(c => c.Id == id)) { throw new InvalidOperationException("Cannot add a duplicate channel"); }
                IApplicationChannel createdChannel = mApplicationChannelFactory.Create(this, id, name);
                // A null result from the factory adds nothing, raises no event and makes
                // AddChannel return null.
                if (createdChannel != null)
                {
                    var channelList = new List<IApplicationChannel>(Channels);
                    channelList.Add(createdChannel);
                    Channels = channelList;

                    // Handlers run inside the lock, so another thread adding or removing a channel
                    // waits until every handler has returned.
                    RaiseChannelListChanged(createdChannel, ApplicationChannelListChangedEventArgs.ChannelListChange.ChannelAdded);
                    return createdChannel;
                }
            }

            return null;
        }

        public IApplicationChannel GetChannel(string id)
        {
            return Channels.FirstOrDefault(c => c.Id == id);
        }

        public void RemoveChannel(IApplicationChannel channel)
        {
            lock (mChannelsLock)
            {
                // Removing a channel that is not in the list does nothing and raises no event.
                if (!Channels.Contains(channel)) { return; }

                // The != here compares references, so only the exact instance passed in is
                // dropped.
                Channels = new List<IApplicationChannel>(Channels.Where(c => c != channel));

                RaiseChannelListChanged(channel, ApplicationChannelListChangedEventArgs.ChannelListChange.ChannelRemoved);
            }
        }

        public void UpdateWebLinks(IReadOnlyDictionary<string, Uri> webLinks)
        {
            // Stores the passed dictionary by reference and does not copy it.
            WebLinks = webLinks;
        }

        public void SetExtendedDataValue(string name, string value)
        {
            mExtendedData[name] = value;
        }

        public string GetExtendedDataValue(string name, string defaultValue = null)
        {
            // Does a linear scan with EqualsOrdinalIgnoreCase instead of a dictionary lookup, so
            // the case of the key does not have to match how it was stored.
            var setting = mExtendedData.FirstOrDefault(ed => ed.Key.EqualsOrdinalIgnoreCase(name));
            // A miss yields the default pair with a null key. Dictionary never holds a null key,
            // so a real entry can never equal that default.
            if (!setting.Equals(default(KeyValuePair<string, string>)))
            {
                return setting.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// The value converted with the invariant culture, or defaultValue when it is missing.
        /// </summary>
        public T GetExtendedDataValue<T>(string name, T defaultValue)
        {
            string value = GetExtendedDataValue(name, null);
            // Conversion errors are not caught and reach the caller. For example, "42" with T =
            // int returns 42, while "abc" with T = int throws.
            return value is null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void ClearExtendedDataValues()
        {
            mExtendedData.Clear();
        }

        private void RaiseChannelListChanged(IApplicationChannel channel, ApplicationChannelListChangedEventArgs.ChannelListChange change)
        {
            var args = new ApplicationChannelListChangedEventArgs(channel, change);
            ChannelListChanged?.Invoke(this, args);
        }
    }
}
