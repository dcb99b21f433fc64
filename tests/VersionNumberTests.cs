/*
 * Checks VersionNumber's ordering, equality and parsing. Parts compare as numbers from the left,
 * and leading zeros are dropped. Strings with fewer than three parts throw ArgumentException.
 */
using System;
using TallaFen;
using Xunit;

public class VersionNumberTests
{
    [Fact]
    public void ComparesPartByPartAndParsesOnlyThreeParts()
    {
        // The comparison is numeric: 10 beats 9 in the second part, though "1.10.0" sorts before
        // "1.9.0" as text.
        Assert.True(new VersionNumber("1.10.0") > new VersionNumber("1.9.0"));
        Assert.True(new VersionNumber("2.0.0") > new VersionNumber("1.99.99"));
        Assert.True(new VersionNumber("1.2.3") < new VersionNumber("1.2.4"));
        Assert.True(new VersionNumber("01.02.03") == new VersionNumber("1.2.3"));
        Assert.True(new VersionNumber("1.2.3").Equals(new VersionNumber("1.2.3")));
        Assert.False(new VersionNumber("1.2.3").Equals(new VersionNumber("1.3.2")));
        Assert.False(new VersionNumber("1.2.3").Equals(null));
        Assert.Equal("1.2.3", new VersionNumber("01.02.03").ToString());

        // The operators accept null on either side without throwing.
        VersionNumber none = null;
        Assert.True(none == null);
        Assert.False(new VersionNumber("1.0.0") == none);
        Assert.True(new VersionNumber("1.0.0") != none);
        Assert.False(none != null);

        Assert.Throws<ArgumentException>(() => new VersionNumber("1.2"));
        Assert.Throws<ArgumentException>(() => new VersionNumber(""));
    }
}
