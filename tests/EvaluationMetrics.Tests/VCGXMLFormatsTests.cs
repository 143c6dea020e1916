/*
 * Checks that the generic XML reader turns the sample results and judgements files into typed
 * listings and judgements, matching query ids, regions, documents and scores. It also checks that
 * the reader throws on truncated XML and on a file of the other format. Both tests find their
 * inputs through Sample.
 */
using System;
using System.IO;
using System.Linq;
using EvaluationMetrics;
using Xunit;

namespace EvaluationMetrics.Tests
{
    public class VCGXMLFormatsTests
    {
        internal static string Sample(string name)
        {
            // Paths resolve against the test binary's base directory, so a samples folder must sit
            // beside the built assembly.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", name);
        }

        [Fact]
        public void DeserializeFromXML_ReadsBothFormats()
        {
            var results = VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.RelevanceListings>(Sample("results.xml"));
            Assert.Equal(new[] { "q1", "q2" }, results.Listings.Select(l => l.QueryId));
            var q1 = results.Listings[0].Results;
            Assert.Equal(new[] { 0, 50, 100, 500 }, q1.Select(r => r.X));
            Assert.Equal("page2", q1[3].Document);
            // The fourth q1 result is the page2 region at (500, 500), sized 10 by 10.
            Assert.Equal(new[] { 500, 10, 10 }, new[] { q1[3].Y, q1[3].Width, q1[3].Height });
            Assert.Equal(0.7f, q1[2].Similarity);
            Assert.Equal(1f, results.Listings[1].Results[0].Similarity);

            var judgements = VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.QueryRelevanceJudgements>(Sample("judgements.xml"));
            Assert.Equal(new[] { "q1", "q2" }, judgements.Judgements.Select(j => j.QueryId));
            var region = judgements.Judgements[0].Regions[1];
            // Boxing into object arrays lets one assertion compare the string, ints and float
            // together; 0.5f must stay a float to equal the boxed Relevance.
            Assert.Equal(new object[] { "page1", 100, 0, 10, 10, 0.5f }, new object[] { region.Document, region.X, region.Y, region.Width, region.Height, region.Relevance });
        }

        [Fact]
        public void DeserializeFromXML_RejectsAFileInAnotherFormat()
        {
            var malformed = Path.GetTempFileName();
            // The text stops after opening tags, so it is not well-formed XML.
            File.WriteAllText(malformed, "<RelevanceListings><RelevanceListing queryid=\"q1\">");
            Assert.ThrowsAny<Exception>(() => VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.RelevanceListings>(malformed));
            File.Delete(malformed);

            // A well-formed file in the judgements format must also be refused.
            Assert.ThrowsAny<Exception>(() => VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.RelevanceListings>(Sample("judgements.xml")));
        }
    }
}
