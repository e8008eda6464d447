using System.Globalization;
using Fensanix.Sbo.Logex.Zaltano;
using Xunit;

namespace Fensanix.Sbo.Logex.Tests
{
    /// <summary>
    /// The queries that <see cref="SboCommands"/> builds.
    /// </summary>
    public class SboCommandsTests
    {
        /// <summary>
        /// Lplm is the qualifying prefix that every expected column carries.
        /// </summary>
        private const string Lplm = "\"TORDENIA_LPLM\".";
        private const string Select = "SELECT " + Lplm + "\"InternalKey\", " + Lplm + "\"MoveDocEntry\", " + Lplm + "\"MoveLineNum\", "
                                      + Lplm + "\"PickListDocEntry\", " + Lplm + "\"PickListLineNum\" FROM \"TORDENIA_LPLM\"";
        /// <summary>
        /// The expected text ends with a space after DESC, and the comparison is exact.
        /// </summary>
        private const string OrderBy = " ORDER BY " + Lplm + "\"MoveDocEntry\" DESC ";

        [Fact]
        public void GetQueryGetLinkPickListMove_HasOneConditionPerGivenKey()
        {
            // The expected numbers are written as en-US formats them, for example 7.5 with a
            // period.
            CultureInfo culture = CultureInfo.GetCultureInfo("en-US");

            // every key gives its condition, joined with AND; a given line number wins over the forced NULL
            Assert.Equal(Select + " WHERE " + Lplm + "\"PickListDocEntry\" = 1 AND " + Lplm + "\"PickListLineNum\" = 2 AND "
                         + Lplm + "\"MoveDocEntry\" = 3 AND " + Lplm + "\"MoveLineNum\" = 4" + OrderBy,
                         SboCommands.GetQueryGetLinkPickListMove(1, 2, 3, 4, true, culture));

            // no pick list line number: IS NULL only when forced
            Assert.Equal(Select + " WHERE " + Lplm + "\"PickListLineNum\" IS NULL  AND " + Lplm + "\"MoveDocEntry\" = 3" + OrderBy,
                         SboCommands.GetQueryGetLinkPickListMove(null, null, 3, null, true, culture));
            // When forcing is off and no line number is given, the pick-list line condition is
            // left out entirely.
            Assert.Equal(Select + " WHERE " + Lplm + "\"MoveDocEntry\" = 3" + OrderBy,
                         SboCommands.GetQueryGetLinkPickListMove(null, null, 3, null, false, culture));

            // no key: no WHERE
            Assert.Equal(Select + OrderBy, SboCommands.GetQueryGetLinkPickListMove(null, null, null, null, false, culture));
        }

        [Fact]
        public void GetQueryInsertMoveLineNewQuantity_NewLineStartsAtVersionOne()
        {
            // Contains is used rather than a full comparison, so only the quantity and version
            // parts of the statement are pinned down.
            string sql = SboCommands.GetQueryInsertMoveLineNewQuantity(3, 4, 5, 7.5, CultureInfo.GetCultureInfo("en-US"));

            // the quantity fills OpenQty and Quantity, the version of the new line is 1
            Assert.Contains(", 7.5, 7.5, ", sql);
            // The literal 1 sits between DestLogUnitIdentKey and the IsLogisticCarrier column that
            // follows it.
            Assert.Contains("\"DestLogUnitIdentKey\", 1, \"TORDENIA_MVLI\".\"IsLogisticCarrier\"", sql);
        }
    }
}
