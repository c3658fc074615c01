/*
 * Shapes the backend news call. A required category goes out, and an array of articles comes back,
 * each with topic and author ids, title, blurb, author name and link. Request and Response are
 * internal, while NewsArticle is public for ILauncherBackendClient callers.
 */
using System;
using System.Runtime.Serialization;

namespace IxriNo.Backend.DataContracts.ixrino
{
    public static class GetNews
    {
        // ********************************************************************
        // Data contract classes for the API get-news
        // ********************************************************************

        [DataContract]
        internal class Request
        {
            [DataMember(Name = "category", IsRequired = true)]
            public string Category { get; set; }
        }

        [DataContract]
        internal class Response
        {
            [DataMember(Name = "news", IsRequired = true)]
            public NewsArticle[] News { get; set; }
        }

        [DataContract]
        public class NewsArticle
        {
            [DataMember(Name = "topic-id", IsRequired = true)]
            public int TopicID { get; set; }
            [DataMember(Name = "title", IsRequired = true)]
            public string Title { get; set; }
            [DataMember(Name = "blurb", IsRequired = true)]
            public string Blurb { get; set; }
            [DataMember(Name = "author-id", IsRequired = true)]
            public int AuthorID { get; set; }
            [DataMember(Name = "author", IsRequired = true)]
            public string Author { get; set; }
            [DataMember(Name = "uri", IsRequired = true)]
            public Uri Uri { get; set; }
            /// <summary>
            /// Optional: ImageUri stays null and Timestamp stays 0 when the backend leaves them
            /// out.
            /// </summary>
            [DataMember(Name = "image", IsRequired = false)]
            public Uri ImageUri { get; set; }
            [DataMember(Name = "timestamp", IsRequired = false)]
            public long Timestamp { get; set; }
            
        }
    }
}
