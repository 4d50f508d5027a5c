/*
 * Checks the Cell value type: addition, division and conversion from Vector3 truncating toward
 * zero, Euclidean distance, text form, and that equal cells hash alike with and without
 * Cell.CellComparer.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Cell arithmetic and hashing, which the construction grid and the dirt cells rest on.</summary>
    public class GridRulesTests
    {
        [Fact]
        public void CellArithmeticTruncatesTowardZero()
        {
            Assert.Equal(new Cell(3, 7), new Cell(1, 2) + new Cell(2, 5));
            // -3 / 2 is expected as -1, not the floor -2, and 5 / 2 as 2.
            Assert.Equal(new Cell(-1, 2), new Cell(-3, 5) / 2);
            // -0.5 and 1.9 become 0 and 1, and the z of 8 plays no part in the cell.
            Assert.Equal(new Cell(0, 1), (Cell)new Vector3(-0.5f, 1.9f, 8f));
            Assert.Equal(5f, Cell.Distance(new Cell(0, 0), new Cell(3, 4)));
            Assert.Equal("(2, -4)", new Cell(2, -4).ToString());
        }

        [Fact]
        public void EqualCellsMeetInSetsWithAndWithoutTheComparer()
        {
            var plain = new HashSet<Cell> { new Cell(1, 2) };
            var compared = new HashSet<Cell>(new Cell.CellComparer()) { new Cell(1, 2) };
            Assert.Contains(new Cell(1, 2), plain);
            Assert.Contains(new Cell(1, 2), compared);
            Assert.DoesNotContain(new Cell(2, 1), compared);
            Assert.Equal(new Cell(1, 2).GetHashCode(), new Cell.CellComparer().GetHashCode(new Cell(1, 2)));
            // Equals(null) is expected to give false rather than throw.
            Assert.False(new Cell(1, 2).Equals(null));
        }
    }
}
