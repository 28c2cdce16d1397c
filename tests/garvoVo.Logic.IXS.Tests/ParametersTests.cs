/*
 * Checks the AI parameter table against aiParams.csv: one line per personality, 30 values each,
 * stored at the indices the read map gives, plus the values derived from them. The same check runs
 * on the table as loaded and after loading the file from disk, and the embedded table is reloaded
 * afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using Xunit;
using P = garvoVo.Logic.IXS.AI.IXSBaseAI.AI_PARAMETER;

namespace garvoVo.Logic.IXS.Tests
{
    public class ParametersTests
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "aiParams.csv");

        // every personality holds the file's 30 values and those loadParameters computes from them
        private static void AssertParametersOfFile(double tolerance)
        {
            var lines = File.ReadAllLines(FilePath);
            Assert.Equal(IXSBaseAI.NUM_PERSONALITIES, lines.Length);
            // Column k goes to parameter read[k]: columns 0–14 to parameters 0–14, column 15 to
            // ACTIVELY_SEEKING_OBJECT_FACTOR, columns 16–29 to parameters 29–42.
            var read = Enumerable.Range(0, 15).Append((int)P.ACTIVELY_SEEKING_OBJECT_FACTOR).Concat(Enumerable.Range(29, 14)).ToArray();
            for (int i = 0; i < IXSBaseAI.NUM_PERSONALITIES; i++)
            {
                var values = lines[i].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(30, values.Length);
                for (int k = 0; k < 30; k++)
                {
                    Assert.Equal(values[k], IXSBaseAI.aiParameters[i, read[k]], tolerance);
                }

                double sheep = values[(int)P.BASE_VALUE_OBJECTS_PER_ROUND_SHEEP];
                // Eight object values from the sheep value: the first three equal it, the next
                // four double it and the last is 0.
                var objectValues = new[] { sheep, sheep, sheep, 2 * sheep, 2 * sheep, 2 * sheep, 2 * sheep, 0 };
                for (int k = 0; k < 8; k++)
                {
                    Assert.Equal(objectValues[k], IXSBaseAI.aiParameters[i, (int)P.BASE_VALUE_OBJECTS_PER_ROUND_SHEEP + k], tolerance);
                }
                double whisky = 0;
                // The whisky value starts at 0 with no rounds to go; e.g. an intercept of 1 and a
                // slope of 0.5 give 0, 1.5 and 3.5 for 0, 1 and 2 rounds to go.
                for (int roundsToGo = 0; roundsToGo < 6; roundsToGo++)
                {
                    Assert.Equal(whisky, IXSBaseAI.aiParameters[i, (int)P.CUMULATIVE_VALUE_OF_WHISKY_0_ROUNDS_TO_GO + roundsToGo], tolerance);
                    whisky += values[(int)P.POINTS_PER_GOLD_INT] + values[(int)P.POINTS_PER_GOLD_SLOPE] * (roundsToGo + 1);
                }
                Assert.True(IXSBaseAI.aiParameters[i, (int)P.POINTS_PER_GOLD_INT] > 0);
            }
        }

        [Fact]
        public void EmbeddedFileLoadsAllPersonalities()
        {
            AssertParametersOfFile(1e-12);
        }

        [Fact]
        public void FileOnDiskLoadsTheSameValues()
        {
            try
            {
                IXSBaseAI.loadParameters(FilePath, false);
                // The same checks, with a looser tolerance than for the embedded table.
                AssertParametersOfFile(1e-6);
            }
            finally
            {
                // Done in finally so later tests read the embedded table even when a check fails.
                IXSBaseAI.loadParameters("garvoVo.Logic.IXS.AI.aiParams.csv", true);
            }
        }
    }
}
