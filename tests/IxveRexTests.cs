using System;
using TallaFen;
using Xunit;

public class IxveRexTests
{
    [Fact]
    public void ComparesPartByPartAndParsesOnlyThreeParts()
    {
        Assert.True(new ixveRex("1.10.0") > new ixveRex("1.9.0"));
        Assert.True(new ixveRex("2.0.0") > new ixveRex("1.99.99"));
        Assert.True(new ixveRex("1.2.3") < new ixveRex("1.2.4"));
        Assert.True(new ixveRex("01.02.03") == new ixveRex("1.2.3"));
        Assert.True(new ixveRex("1.2.3").Equals(new ixveRex("1.2.3")));
        Assert.False(new ixveRex("1.2.3").Equals(new ixveRex("1.3.2")));
        Assert.False(new ixveRex("1.2.3").Equals(null));
        Assert.Equal("1.2.3", new ixveRex("01.02.03").ToString());

        ixveRex none = null;
        Assert.True(none == null);
        Assert.False(new ixveRex("1.0.0") == none);
        Assert.True(new ixveRex("1.0.0") != none);
        Assert.False(none != null);

        Assert.Throws<ArgumentException>(() => new ixveRex("1.2"));
        Assert.Throws<ArgumentException>(() => new ixveRex(""));
    }
}
