using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EvaluationMetrics
{
    /// <summary>
    /// The two XML formats the tool reads: a word-spotting system's ranked results and the query
    /// relevance judgements they are scored against.
    /// </summary>
    public class VCGXMLFormats
    {
        /// <summary>
        /// A word's rectangle in a document, shared by results and judged regions.
        /// </summary>
        public class WordRegion
        {
            [XmlAttribute("document")]
            public String Document { get; set; }

            [XmlAttribute("x")]
            public int X { get; set; }

            [XmlAttribute("y")]
            public int Y { get; set; }

            [XmlAttribute("width")]
            public int Width { get; set; }

            [XmlAttribute("height")]
            public int Height { get; set; }
        }

        public class Result : WordRegion
        {
            [XmlAttribute("similarity")]
            public float Similarity { get; set; } = 1;
        }

        public class RelevantRegion : WordRegion
        {
            /// <summary>
            /// Between 0 and 1; the gain NDCG gives a result matched to this region.
            /// </summary>
            [XmlAttribute("relevance")]
            public float Relevance { get; set; } = 1;
        }

        /// <summary>
        /// One query's results in rank order. The low-memory mode streams these elements one at a
        /// time, so each query's listing stays one element.
        /// </summary>
        [XmlRoot("RelevanceListing")]
        public class RelevanceListing
        {
            [XmlAttribute("queryid")]
            public String QueryId { get; set; }

            [XmlElement("Result")]
            public List<Result> Results { get; set; } = new List<Result>();
        }

        [XmlRoot("RelevanceListings")]
        public class RelevanceListings
        {
            [XmlElement("RelevanceListing")]
            public List<RelevanceListing> Listings { get; set; } = new List<RelevanceListing>();
        }

        public class QueryRelevanceJudgement
        {
            [XmlAttribute("queryid")]
            public String QueryId { get; set; }

            [XmlElement("Region")]
            public List<RelevantRegion> Regions { get; set; } = new List<RelevantRegion>();
        }

        [XmlRoot("QueryRelevanceJudgements")]
        public class QueryRelevanceJudgements
        {
            [XmlElement("QueryRelevanceJudgement")]
            public List<QueryRelevanceJudgement> Judgements { get; set; } = new List<QueryRelevanceJudgement>();
        }

        /// <summary>
        /// Reads a file of one of the formats above; throws when the file is not in that format.
        /// </summary>
        public static T DeserializeFromXML<T>(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
