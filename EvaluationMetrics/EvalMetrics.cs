/*
 * Scores a ranked list of rectangular document regions against ground-truth regions. The
 * constructor first matches results to ground truth: a result becomes correct when it lies in the
 * same document as a still-unclaimed ground-truth region and overlaps it above the shared
 * threshold, and it takes that region's similarity score as its relevance. Every metric property
 * then only reads these per-result flags and scores, walking the results in the dictionary's
 * enumeration order as the ranking. The metrics are precision at cutoffs, recall, an eleven-point
 * curve, average precision, binary and graded NDCG, and a rank-weighted score whose cutoff is
 * chosen by matching a target generality. The static threshold and overlap method are read during
 * construction, and the generality target is read when that score is computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace EvaluationMetrics
{
    public class EvalMetrics
    {
        /// <summary>
        /// One ranked result: region rect in document docKey, plus Position, which AP and PRCurve
        /// pass to P and Recall as the number of leading results, so a Position of 0 or less drops
        /// the result from those two metrics.
        /// </summary>
        public class ResultInfo
        {
            public int Position { get; set; }

            public Rectangle rect { get; set; }

            public String docKey { get; set; }

            public float similarity { get; set;}

            public ResultInfo(String docKey, Rectangle rect, int Position, float similarity = 1)
            {
                this.rect = rect;
                this.Position = Position;
                this.docKey = docKey;
                this.similarity = similarity;
            }
        }

        /// <summary>
        /// One ground-truth region; Id keys the claim flag that lets only one result match it, and
        /// SimilarityScore becomes that result's graded relevance in NDCG.
        /// </summary>
        public class GTFormat
        {
            public float SimilarityScore { get; set; } // between 0 and 1

            public Rectangle Rect { get; set; }

            public String DocumentName { get; set; }

            public int Id { get; set; }

            public GTFormat(int id, string docKey, Rectangle rect, float similarityScore)
            {
                this.SimilarityScore = similarityScore;
                this.Rect = rect;
                this.DocumentName = docKey;
                this.Id = id;
            }
        }

        /// <summary>
        /// Matching needs overlap strictly above this value, so exactly 0.7 is not a hit; being
        /// static, a change affects only instances constructed afterwards.
        /// </summary>
        public static float overlappingThreshold = 0.7f; // what % of overlap counts for calulcate metrics ( eq. to hit the correct answer)
        /// <summary>
        /// Target share of correct results in the prefix that FindK picks as the cutoff for NCORS.
        /// </summary>
        public static float observableGenerality = 0.25f; // define the generality

        /// <summary>
        /// Ranked results keyed by id; this dictionary's enumeration order is the ranking every
        /// metric walks.
        /// </summary>
        Dictionary<int, ResultInfo> RDic;
        /// <summary>
        /// Graded relevance per result key: the matched region's SimilarityScore, or 0 when
        /// unmatched.
        /// </summary>
        Dictionary<int, float> relevanceScore;
        /// <summary>
        /// Every result key gets an entry during matching, so metric lookups cannot miss for keys
        /// present at construction.
        /// </summary>
        Dictionary<int, bool> isCorrect;
        /// <summary>
        /// Per ground-truth Id, whether a result has already claimed that region.
        /// </summary>
        Dictionary<int, bool> isUsed;
        GTFormat[] GTInfo;
        /// <summary>
        /// Number of ground-truth regions: the denominator of recall and AP and the ideal hit count
        /// for binary NDCG.
        /// </summary>
        int nCorrectGT;

        /// <summary>
        /// isUsed is filled before matching because matching reads each flag by Id; a repeated Id
        /// makes Dictionary.Add throw. nCorrectGT is assigned after matching, which does not read
        /// it.
        /// </summary>
        public EvalMetrics(Dictionary<int, ResultInfo> Results, GTFormat[] GTInfo)
        {
            this.RDic = Results;
            this.GTInfo = GTInfo;
            this.isUsed = new Dictionary<int, bool>();
            foreach (var infoGT in GTInfo)
            {
                this.isUsed.Add(infoGT.Id, false);
            }

            calcNonBinaryCorrectness(overlappingThreshold);
            this.nCorrectGT = GTInfo.Count(); // get the number of object in the GTInfo
        }

        /// <summary>
        /// Divides by the number of results actually taken, so with 3 results of which 2 are
        /// correct, P(5) is 2/3 rather than 2/5.
        /// </summary>
        private float P(int First)
        {
            var countCorrect = 0;
            var result = RDic.Take(First).ToArray(); // select 1st...num
            var num = (result.Count() < First) ? result.Count() : First; // if result is smaller than the requirement

            if (num == 0) // if no results, the precision  = 0.0
            {
                return 0.0f;
            }
            for (int i = 0; i < num; i++)
            {
                if (isCorrect[result[i].Key])
                {
                    countCorrect++;
                }
            }
            return countCorrect / (float)num;
        }

        /// <summary>
        /// Like P, but once the cutoff exceeds the number of ground-truth regions it divides by
        /// that number. With 2 regions and 5 results of which 2 are correct, it gives 2/2 = 1 where
        /// P gives 0.4.
        /// </summary>
        private float P_v2(int First) // used for evaluate P5 and P10
        {
            var countCorrect = 0;
            var result = RDic.Take(First).ToArray(); // select 1st...num
            var num = (result.Count() < First) ? result.Count() : First; // if result is smaller than the requirement

            if (num == 0) // if no results, the precision  = 0.0
            {
                return 0.0f;
            }
            for (int i = 0; i < num; i++)
            {
                if (isCorrect[result[i].Key])
                {
                    countCorrect++;
                }
            }
            if (num <= nCorrectGT)
            {
                return countCorrect / (float)num;
            }
            else
            {
                return countCorrect / (float)nCorrectGT;
            }
        }

        /// <summary>
        /// Correct results among the first First divided by all ground-truth regions, found or not.
        /// </summary>
        private float Recall(int First)
        {
            var countCorrect = 0;
            var result = RDic.Take(First).ToArray(); // select 1st...num
            var num = (result.Count() < First) ? result.Count() : First; // if result is smaller than the requirement
            for (int i = 0; i < num; i++)
            {
                if (isCorrect[result[i].Key])
                {
                    countCorrect++;
                }
            }
            return countCorrect / (float)nCorrectGT;
        }

        public float RPrecision
        {
            get
            {
                return P(nCorrectGT);
            }
        }

        /// <summary>
        /// Builds one recall and precision point for each correct result, cut off at its Position,
        /// then reduces them to eleven interpolated precisions; with no correct result all eleven
        /// stay 0.
        /// </summary>
        public float[] PRCurve
        {
            get
            {
                var recallList = new List<float>();
                var precisionList = new List<float>();
                int correctRank; // locate the position of the result that is currently on the curve
                foreach (var result in RDic)
                {
                    correctRank = isCorrect[result.Key] ? result.Value.Position : -1;
                    if (correctRank > 0) // only considers the correct recall points ( eq. to reaching the recall)
                    {
                        precisionList.Add(P(correctRank));
                        recallList.Add(Recall(correctRank));
                    }
                }

                var elevenPoints = new float[11];
                if (recallList.Count == 0)
                {
                    return elevenPoints;
                }

                // Eleven-point interpolation: for recall levels 0, 0.1 ... 1.0, take the best
                // precision among points whose recall is at least that level, or 0 if none reach
                // it. The level is rounded to float like the recalls, so that a recall of exactly
                // 0.7 or 0.9 reaches its level.
                for (int i_recallRate = 0; i_recallRate <= 10; i_recallRate++)
                {
                    // Pairing each recall with its index lets the precision at the same index be
                    // looked up in the parallel list.
                    var result =
                        recallList.Select((x, index) => new KeyValuePair<int, float>(index, x))
                        .Where(x => x.Value >= (float)(i_recallRate * 0.1));
                    elevenPoints[i_recallRate] = result.Count() == 0 ? 0.0f : result.Max(x => precisionList[x.Key]);
                }
                return elevenPoints;
            }
        }

        /// <summary>
        /// Divides by all ground-truth regions, so regions never found count as precision 0. With 2
        /// regions and hits at Positions 1 and 3, AP = (1 + 2/3) / 2 ≈ 0.83.
        /// </summary>
        public float AP
        {
            get
            {
                int correctRank;
                float ap = 0.0f;
                foreach (var result in RDic)
                {
                    correctRank = isCorrect[result.Key] ? result.Value.Position : -1;
                    if (correctRank > 0) // only considers the correct precision points ( eq. to reaching the recall)
                    {
                        ap += P(correctRank);
                    }
                }
                return ap / this.nCorrectGT;
            }
        }

        /// <summary>
        /// Uses P_v2, so the score is not lowered when fewer than 5 ground-truth regions exist.
        /// </summary>
        public float P5
        {
            get
            {
                return P_v2(5);
            }
        }

        public float P10
        {
            get
            {
                return P_v2(10);
            }
        }

        /// <summary>
        /// Matching lets each region credit one result, so hits never outnumber nCorrectGT; the
        /// ratio is at most 1 and reaches 1 when all regions fill the top ranks.
        /// </summary>
        public float NDCGBinary
        {
            get
            {
                return CalculateDcg(true) / CalculateBinaryOptimalDcg();
            }
        }

        /// <summary>
        /// Graded version: each hit gains its matched SimilarityScore, normalised by the best
        /// ordering of all positive ground-truth scores.
        /// </summary>
        public float NDCG
        {
            get
            {
                return CalculateDcg(false) / CalculateOptimalDcg();
            }
        }

        private float CalculateDcg(bool binary)
        {
            int rank = 1;
            float dcg = 0.0f;
            foreach (var result in RDic)
            {
                if (isCorrect[result.Key])
                {
                    if (binary)
                    {
                        // Here rank is the enumeration position, not Position. Rank 1 counts fully
                        // and later ranks are divided by the base-2 log, so rank 2 also weighs 1
                        // and rank 3 about 0.63.
                        dcg += rank == 1 ? 1 : 1 / (float)Math.Log(rank, 2);
                    }
                    else
                    {
                        // The graded branch applies the same rank discount with relevanceScore as
                        // the gain.
                        dcg += rank == 1 ? relevanceScore[result.Key] : relevanceScore[result.Key] / (float)Math.Log(rank, 2);
                    }
                }
                // rank advances for wrong results too, so a miss pushes later hits to smaller
                // weights.
                rank++;
            }
            return dcg;
        }

        /// <summary>
        /// The score at index i is divided by log2(i + 1), so index 1 also weighs 1: scores 1, 0.5,
        /// 0.5 give 1 + 0.5 + 0.5/1.585 ≈ 1.82. With no positive score, scores[0] throws
        /// IndexOutOfRangeException.
        /// </summary>
        private float CalculateOptimalDcg()
        {
            float[] scores = GTInfo.Where(x => x.SimilarityScore > 0).Select(x => x.SimilarityScore).OrderByDescending(x => x).ToArray();

            float dcgOpt = scores[0];
            for (int i = 1; i < scores.Length; i++)
            {
                dcgOpt += scores[i] / (float)Math.Log(i + 1, 2);
            }
            return dcgOpt;
        }

        private float CalculateBinaryOptimalDcg()
        {
            float dcgOpt = 1.0f;
            // The ideal ranking puts every region first: for 3 regions 1 + 1/log2 2 + 1/log2 3 ≈ 2.63.
            for (int i = 2; i <= this.nCorrectGT; i++)
            {
                dcgOpt += 1 / (float)Math.Log(i, 2);
            }
            return dcgOpt;
        }

        /// <summary>
        /// Intersection area over the ground-truth area, or over the area of Rectangle.Union, the
        /// bounding rectangle of both. A 10x10 region at (0,0) against one at (5,0) shares 50: 0.5
        /// by area, 50/150 ≈ 0.33 by the union box. Non-overlapping rectangles give 0.
        /// </summary>
        private float getOverlappingScore(Rectangle GTrect, Rectangle rect)
        {
            float overlappingScore = 0.0f;
            Rectangle intersectResult = Rectangle.Intersect(GTrect, rect);
            float areaGTrect = GTrect.Width * GTrect.Height;
            // The union box is computed only when the union method is selected.
            Func<float> areaUnionRect = () => {
                Rectangle unionresult = Rectangle.Union(rect, GTrect);
                return unionresult.Width * unionresult.Height;
            };
            if (!intersectResult.IsEmpty)
            {
                float areaIntersectRect = intersectResult.Width * intersectResult.Height;
                float areaNorm = (overlappingMethod == OverlappingMethodType.IntersectionOverArea) ? areaGTrect : areaUnionRect();
                overlappingScore = areaIntersectRect / areaNorm;
            }
            return overlappingScore;
        }

        public enum OverlappingMethodType {IntersectionOverUnion, IntersectionOverArea}
        /// <summary>
        /// Static, so it applies to every instance and is read during matching in the constructor.
        /// </summary>
        public static OverlappingMethodType overlappingMethod = OverlappingMethodType.IntersectionOverArea;

        private float getWeightOverlapping(float wgtOverlapping)
        {
            if (wgtOverlapping > 0.99)
            {
                return 1.0f;
            }
            return (float) Math.Round((Math.Pow(Math.E, -90 * Math.Pow(Math.E, (-9 * wgtOverlapping)))),2);
        }

        private void calcSimilarityScore()
        {
            this.relevanceScore = new Dictionary<int, float>();
            foreach (var result in RDic)
            {
                this.relevanceScore.Add(result.Key, 0);
            }

            foreach (var infoGT in GTInfo)
            {
                foreach (var result in RDic)
                {
                    if (result.Value.docKey == infoGT.DocumentName)
                    {
                        // find the overlapping to find the level correctness
                        float overlappingScore = this.getOverlappingScore(infoGT.Rect, result.Value.rect);
                        overlappingScore = getWeightOverlapping(overlappingScore);
                        if (overlappingScore > 0.0f) // I found the piece of data that should be correct
                        {
                            overlappingScore *= infoGT.SimilarityScore;

                            // Case : relevance score : take highest value
                            this.relevanceScore[result.Key] = Math.Max(this.relevanceScore[result.Key], overlappingScore);
                        }
                    }
                }
            }
        }

        private void calcCorrectness(float thr)
        {
            this.isCorrect = new Dictionary<int, bool>();
            foreach (var result in RDic)
            {
                isCorrect.Add(result.Key, false);
            }

            foreach (var infoGT in GTInfo)
            {
                foreach (var result in RDic)
                {
                    if (result.Value.docKey == infoGT.DocumentName)
                    {
                        if (getOverlappingScore(infoGT.Rect, result.Value.rect) > thr)
                        {
                            isCorrect[result.Key] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Greedy one-to-one matching: each result, in ranking order, claims every unclaimed region
        /// in its document that it overlaps above thr. A region credits only the earliest
        /// overlapping result, so later duplicates stay wrong. A result claiming several regions
        /// keeps the last one's score.
        /// </summary>
        private void calcNonBinaryCorrectness(float thr)
        {
            this.isCorrect = new Dictionary<int, bool>();
            this.relevanceScore = new Dictionary<int, float>();
            foreach (var result in RDic)
            {
                isCorrect.Add(result.Key, false);
                this.relevanceScore.Add(result.Key, 0.0f);
            }

            // Results form the outer loop so earlier ranks claim regions first.
            foreach (var result in RDic)
            {
                foreach (var infoGT in GTInfo)
                {
                    if (result.Value.docKey == infoGT.DocumentName)
                    {
                        if (getOverlappingScore(infoGT.Rect, result.Value.rect) > thr && isUsed[infoGT.Id] == false)
                        {
                            isCorrect[result.Key] = true;
                            relevanceScore[result.Key] = infoGT.SimilarityScore;
                            isUsed[infoGT.Id] = true;
                        }
                    }
                }
            }
        }

        /*************** NCORS ***************/

        public float calcNCORS()
        {
            float newGenerality;
            int newCorrect;
            // Share of returned results that the ground-truth regions could fill; it only tunes
            // conceptSpecificity.
            float realGenerality = (float)this.nCorrectGT / RDic.Count();
            int K = FindK(observableGenerality, out newGenerality, out newCorrect);

            // Falls as generality grows: about 1.18 at 0, 0.99 at 0.25 and 0.90 at 1.
            float conceptSpecificity = 1f / (16f * realGenerality + 3f) + 0.85f;
            // The ideal places the same number of hits at the top, and the weights fall with rank,
            // so the ratio is at most 1 before the specificity factor.
            return calcCORS(K) / calcIdealCORS(K, newCorrect) * conceptSpecificity;
        }

        private float calcCORS(int K)
        {
            double CORS = 0.0;
            int numResult = 0;
            foreach (var result in RDic)
            {
                if (isCorrect[result.Key])
                {
                    // The rank weight falls from about 0.995 at index 0 towards 0.20 at index K.
                    CORS += 1 - 0.8 * Math.Pow(Math.E , -5 * Math.Pow(Math.E , -10 * (numResult / (float)K)));
                }
                numResult++;
                // numResult is already incremented here, so indices 0 to K-1 are scored, the same
                // K results that FindK counted the ideal hits among.
                if (numResult >= K)
                {
                    break;
                }
            }
            return (float)CORS;
        }

        /// <summary>
        /// Same rank weights as calcCORS, with newCorrect hits at indices 0 to newCorrect-1.
        /// </summary>
        private float calcIdealCORS(int K, int newCorrect)
        {
            double CORS = 0.0;
            for (int i = 0; i < newCorrect; i++)
            {
                CORS += 1 - 0.8 * Math.Pow(Math.E, -5 * Math.Pow(Math.E, -10 * (i / (float)K)));
            }
            return (float)CORS;
        }

        /// <summary>
        /// Picks the prefix length whose share of correct results is closest to targetGenerality.
        /// Because numResult only grows, later prefixes win ties. The scan stops after a prefix
        /// whose share is 0.01 or less. Flags T,F,F,F,T give shares 1, 0.5, 0.33, 0.25 and 0.4, so
        /// K = 4 with 1 hit. With no results, K and the outs stay -1.
        /// </summary>
        private int FindK(float targetGenerality, out float newGenerality, out int newNumberGT)
        {
            float bestMin = float.MaxValue; // ~ inf
            int bestK = -1;
            newGenerality = -1; newNumberGT = -1;
            int numResult = 1;
            foreach (var result in RDic)
            {
                int numberGT;
                float Generality = getGenerality(numResult, out numberGT);
                float diff = Math.Abs(targetGenerality - Generality);
                if (diff < bestMin || (diff == bestMin && bestK < numResult))
                {
                    bestK = numResult;
                    bestMin = diff;
                    newGenerality = Generality;
                    newNumberGT = numberGT;
                }
                numResult++;
                if (Generality <= 0.01f)
                {
                    break;
                }
            }
            return bestK;
        }

        /// <summary>
        /// position runs one ahead, so the loop stops after exactly numResult entries. The division
        /// is always by numResult, even when fewer results exist.
        /// </summary>
        private float getGenerality(int numResult, out int newNumberGT)
        {
            int position = 1;
            newNumberGT = 0;
            foreach (var result in RDic)
            {
                if (isCorrect[result.Key])
                {
                    newNumberGT++;
                }
                position++;
                if (position > numResult)
                {
                    break;
                }
            }
            return (float)newNumberGT / numResult;
        }
    }
}
