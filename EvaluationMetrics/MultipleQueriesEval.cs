using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace EvaluationMetrics
{
    /// <summary>
    /// Scores every query of a results listing against the judgements, one EvalMetrics a query.
    /// </summary>
    public class MultipleQueriesEval
    {
        public class EvalMetricSet
        {
            public float P5 { get; set; }

            public float P10 { get; set; }

            public float RPrecision { get; set; }

            /// <summary>
            /// A query's AP, or the mean of them over all queries.
            /// </summary>
            public float MAP { get; set; }

            public float NDCG { get; set; }

            public float NDCGBinary { get; set; }

            /// <summary>
            /// Interpolated precision at recall 0, 0.1 ... 1.
            /// </summary>
            public float[] PRCurve { get; set; } = new float[11];
        }

        /// <summary>
        /// Scores each query of the listing that has judgements; the queries run in parallel, so
        /// an error reaches the caller wrapped in an AggregateException.
        /// </summary>
        public static ConcurrentDictionary<string, EvalMetricSet> calcMultiEvals(VCGXMLFormats.RelevanceListings results, VCGXMLFormats.QueryRelevanceJudgements judgements, float threshold, EvalMetrics.OverlappingMethodType method)
        {
            var groundTruth = prepare(judgements, threshold, method);
            var evaluations = new ConcurrentDictionary<string, EvalMetricSet>();
            Parallel.ForEach(results.Listings, listing => evalQuery(listing, groundTruth, evaluations));
            return evaluations;
        }

        /// <summary>
        /// Low-memory mode: reads the results one query listing at a time and scores each as it
        /// is read.
        /// </summary>
        public static ConcurrentDictionary<string, EvalMetricSet> calcMultiEvalsStream(XmlReader reader, VCGXMLFormats.QueryRelevanceJudgements judgements, float threshold, EvalMetrics.OverlappingMethodType method)
        {
            var groundTruth = prepare(judgements, threshold, method);
            var evaluations = new ConcurrentDictionary<string, EvalMetricSet>();
            var serializer = new XmlSerializer(typeof(VCGXMLFormats.RelevanceListing));
            while (reader.ReadToFollowing("RelevanceListing"))
            {
                using (var listingReader = reader.ReadSubtree())
                {
                    evalQuery((VCGXMLFormats.RelevanceListing)serializer.Deserialize(listingReader), groundTruth, evaluations);
                }
            }
            return evaluations;
        }

        /// <summary>
        /// The mean of each score over the queries and the point-wise mean of their curves; all
        /// zero for an empty set.
        /// </summary>
        public static EvalMetricSet meanMultiEvals(ConcurrentDictionary<string, EvalMetricSet> evaluations)
        {
            var sets = evaluations.Values.ToArray();
            var mean = new EvalMetricSet();
            if (sets.Length == 0)
            {
                return mean;
            }

            mean.P5 = sets.Average(x => x.P5);
            mean.P10 = sets.Average(x => x.P10);
            mean.RPrecision = sets.Average(x => x.RPrecision);
            mean.MAP = sets.Average(x => x.MAP);
            mean.NDCG = sets.Average(x => x.NDCG);
            mean.NDCGBinary = sets.Average(x => x.NDCGBinary);
            for (int i = 0; i < mean.PRCurve.Length; i++)
            {
                mean.PRCurve[i] = sets.Average(x => x.PRCurve[i]);
            }
            return mean;
        }

        /// <summary>
        /// EvalMetrics reads the static threshold and method when it is constructed, so they are
        /// set here first. Returns the regions by query id, with Ids unique across all queries.
        /// </summary>
        private static Dictionary<string, EvalMetrics.GTFormat[]> prepare(VCGXMLFormats.QueryRelevanceJudgements judgements, float threshold, EvalMetrics.OverlappingMethodType method)
        {
            EvalMetrics.overlappingThreshold = threshold;
            EvalMetrics.overlappingMethod = method;

            int id = 0;
            var groundTruth = new Dictionary<string, EvalMetrics.GTFormat[]>();
            foreach (var judgement in judgements.Judgements)
            {
                groundTruth[judgement.QueryId] = judgement.Regions
                    .Select(r => new EvalMetrics.GTFormat(id++, r.Document, new Rectangle(r.X, r.Y, r.Width, r.Height), r.Relevance))
                    .ToArray();
            }
            return groundTruth;
        }

        private static void evalQuery(VCGXMLFormats.RelevanceListing listing, Dictionary<string, EvalMetrics.GTFormat[]> groundTruth, ConcurrentDictionary<string, EvalMetricSet> evaluations)
        {
            EvalMetrics.GTFormat[] regions;
            if (!groundTruth.TryGetValue(listing.QueryId, out regions))
            {
                return;
            }

            // Keyed and positioned by the 1-based rank, in rank order.
            var results = new Dictionary<int, EvalMetrics.ResultInfo>();
            foreach (var r in listing.Results)
            {
                int rank = results.Count + 1;
                results.Add(rank, new EvalMetrics.ResultInfo(r.Document, new Rectangle(r.X, r.Y, r.Width, r.Height), rank, r.Similarity));
            }

            var metrics = new EvalMetrics(results, regions);
            evaluations[listing.QueryId] = new EvalMetricSet
            {
                P5 = metrics.P5,
                P10 = metrics.P10,
                RPrecision = metrics.RPrecision,
                MAP = metrics.AP,
                NDCG = metrics.NDCG,
                NDCGBinary = metrics.NDCGBinary,
                PRCurve = metrics.PRCurve
            };
        }
    }
}
