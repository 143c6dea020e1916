using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using EvaluationMetrics;
using Xunit;

namespace EvaluationMetrics.Tests
{
    /// <summary>
    /// EvalMetrics keeps the threshold and method in static fields, so these run in one class, one
    /// after another.
    /// </summary>
    public class MultipleQueriesEvalTests
    {
        private const float Threshold = 0.7f;

        private const EvalMetrics.OverlappingMethodType Area = EvalMetrics.OverlappingMethodType.IntersectionOverArea;

        private static VCGXMLFormats.RelevanceListings Results()
        {
            return VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.RelevanceListings>(VCGXMLFormatsTests.Sample("results.xml"));
        }

        private static VCGXMLFormats.QueryRelevanceJudgements Judgements()
        {
            return VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.QueryRelevanceJudgements>(VCGXMLFormatsTests.Sample("judgements.xml"));
        }

        [Fact]
        public void CalcMultiEvals_ScoresEachQueryByHand()
        {
            var evaluations = MultipleQueriesEval.calcMultiEvals(Results(), Judgements(), Threshold, Area);

            // q1: ranks 1 and 3 hit two of its three regions (relevance 1 and 0.5).
            var q1 = evaluations["q1"];
            Assert.Equal(2f / 3, q1.P5, 4);
            Assert.Equal(2f / 3, q1.P10, 4);
            Assert.Equal(2f / 3, q1.RPrecision, 4);
            Assert.Equal((1 + 2f / 3) / 3, q1.MAP, 4);
            // (1 + 0.5/log2 3) / (1 + 1/log2 2 + 0.5/log2 3) and (1 + 1/log2 3) / (1 + 1/log2 2 + 1/log2 3)
            Assert.Equal(0.56813, q1.NDCG, 4);
            Assert.Equal(0.61992, q1.NDCGBinary, 4);
            Assert.Equal(new[] { 1f, 1, 1, 1, 2f / 3, 2f / 3, 2f / 3, 0, 0, 0, 0 }, q1.PRCurve);

            // q2: its only region is found at rank 2, which weighs no more than rank 1.
            Assert.Equal(0.5f, evaluations["q2"].MAP, 4);
            Assert.Equal(1f, evaluations["q2"].NDCG, 4);
            Assert.Equal(1f, evaluations["q2"].NDCGBinary, 4);
            Assert.Equal(2, evaluations.Count);
        }

        [Fact]
        public void CalcMultiEvalsStream_GivesTheSameAsCalcMultiEvals()
        {
            var expected = MultipleQueriesEval.calcMultiEvals(Results(), Judgements(), Threshold, Area);
            ConcurrentDictionary<string, MultipleQueriesEval.EvalMetricSet> streamed;
            using (var reader = XmlReader.Create(VCGXMLFormatsTests.Sample("results.xml")))
            {
                streamed = MultipleQueriesEval.calcMultiEvalsStream(reader, Judgements(), Threshold, Area);
            }

            Assert.Equal(expected.Keys, streamed.Keys);
            foreach (var query in expected.Keys)
            {
                var e = expected[query];
                var s = streamed[query];
                Assert.Equal(new[] { e.P5, e.P10, e.RPrecision, e.MAP, e.NDCG, e.NDCGBinary }, new[] { s.P5, s.P10, s.RPrecision, s.MAP, s.NDCG, s.NDCGBinary });
                Assert.Equal(e.PRCurve, s.PRCurve);
            }
        }

        [Fact]
        public void MeanMultiEvals_AveragesTheQueries_AndAnEmptySetGivesZeros()
        {
            var mean = MultipleQueriesEval.meanMultiEvals(MultipleQueriesEval.calcMultiEvals(Results(), Judgements(), Threshold, Area));
            Assert.Equal((2f / 3 + 1) / 2, mean.P5, 4);
            Assert.Equal(((1 + 2f / 3) / 3 + 0.5f) / 2, mean.MAP, 4);
            Assert.Equal(0.75f, mean.PRCurve[0], 4);
            Assert.Equal(0.25f, mean.PRCurve[10], 4);

            var empty = MultipleQueriesEval.meanMultiEvals(new ConcurrentDictionary<string, MultipleQueriesEval.EvalMetricSet>());
            Assert.Equal(0f, empty.MAP);
            Assert.Equal(new float[11], empty.PRCurve);
        }

        [Fact]
        public void CalcMultiEvals_AppliesTheThresholdAndMethodPassedIn()
        {
            // A 20x20 result around a 10x10 region: all of the region's area, a quarter of the union.
            var listings = new VCGXMLFormats.RelevanceListings();
            var listing = new VCGXMLFormats.RelevanceListing { QueryId = "q" };
            listing.Results.Add(new VCGXMLFormats.Result { Document = "d", Width = 20, Height = 20 });
            listings.Listings.Add(listing);
            var judgements = new VCGXMLFormats.QueryRelevanceJudgements();
            var judgement = new VCGXMLFormats.QueryRelevanceJudgement { QueryId = "q" };
            judgement.Regions.Add(new VCGXMLFormats.RelevantRegion { Document = "d", X = 5, Y = 5, Width = 10, Height = 10 });
            judgements.Judgements.Add(judgement);

            Assert.Equal(1f, MultipleQueriesEval.calcMultiEvals(listings, judgements, 0.7f, Area)["q"].MAP);
            Assert.Equal(0f, MultipleQueriesEval.calcMultiEvals(listings, judgements, 0.7f, EvalMetrics.OverlappingMethodType.IntersectionOverUnion)["q"].MAP);
            Assert.Equal(1f, MultipleQueriesEval.calcMultiEvals(listings, judgements, 0.2f, EvalMetrics.OverlappingMethodType.IntersectionOverUnion)["q"].MAP);
        }

        [Fact]
        public void CalcMultiEvals_WrapsAQueryError()
        {
            // No region of q2 with a relevance above 0 leaves its NDCG without an ideal ranking.
            var judgements = Judgements();
            judgements.Judgements[1].Regions[0].Relevance = 0;

            var error = Assert.Throws<AggregateException>(() => MultipleQueriesEval.calcMultiEvals(Results(), judgements, Threshold, Area));
            Assert.IsType<IndexOutOfRangeException>(error.InnerException);
        }

        [Fact]
        public void PRCurve_ReachesALevelThatARecallEqualsExactly()
        {
            // Seven of ten regions found at ranks 1 to 7: precision 1 up to recall 0.7, none after.
            var regions = new EvalMetrics.GTFormat[10];
            var results = new Dictionary<int, EvalMetrics.ResultInfo>();
            for (int i = 0; i < regions.Length; i++)
            {
                regions[i] = new EvalMetrics.GTFormat(i, "d", new Rectangle(i * 20, 0, 10, 10), 1);
            }
            for (int rank = 1; rank <= 7; rank++)
            {
                results.Add(rank, new EvalMetrics.ResultInfo("d", regions[rank - 1].Rect, rank));
            }

            Assert.Equal(new[] { 1f, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0 }, new EvalMetrics(results, regions).PRCurve);
        }

        [Fact]
        public void CalcNCORS_ByHand()
        {
            EvalMetrics.overlappingThreshold = Threshold;
            EvalMetrics.overlappingMethod = Area;
            var regions = new[]
            {
                new EvalMetrics.GTFormat(0, "d", new Rectangle(0, 0, 10, 10), 1),
                new EvalMetrics.GTFormat(1, "d", new Rectangle(20, 0, 10, 10), 1)
            };
            Func<Rectangle[], float> ncors = rects =>
            {
                var results = new Dictionary<int, EvalMetrics.ResultInfo>();
                for (int rank = 1; rank <= rects.Length; rank++)
                {
                    results.Add(rank, new EvalMetrics.ResultInfo("d", rects[rank - 1], rank));
                }
                return new EvalMetrics(results, regions).calcNCORS();
            };
            var miss = new Rectangle(60, 0, 10, 10);

            // Hits at ranks 1 and 3 of 4 give K = 4 with two hits: the rank weights at indices 0
            // and 2 over those at 0 and 1, times the specificity 1/11 + 0.85 of a generality of 2/4.
            Assert.Equal(0.78485, ncors(new[] { regions[0].Rect, miss, regions[1].Rect, miss }), 4);
            // Hits at ranks 1 and 5 give K = 4 with one hit; the hit at rank 5, past K, is not
            // scored: 1 times the specificity 1/9.4 + 0.85 of a generality of 2/5.
            Assert.Equal(0.95638, ncors(new[] { regions[0].Rect, miss, miss, miss, regions[1].Rect }), 4);
        }
    }
}
