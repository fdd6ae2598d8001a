/*
 * Checks that a HashSet matches PMark by partname alone: a mark with Shut set matches one without
 * it, and a different partname does not.
 */
using System.Collections.Generic;
using LinesMan;
using Xunit;

public class PMarkTests
{
    [Fact]
    public void MarksWithTheSamePartNameAreOneKeyWhetherOrNotTheirTimesAreSet()
    {
        HashSet<PMark> marks = new HashSet<PMark> { new PMark { partname = "a_1.jpg" } };
        Assert.Contains(new PMark { partname = "a_1.jpg", Shut = new System.DateTime(2020, 9, 20) }, marks);
        Assert.DoesNotContain(new PMark { partname = "a_2.jpg" }, marks);
    }
}
