using MimeTor.Helpers;
using Xunit;

namespace MimeTor.Tests;

public class ViewHelperTests
{
    [Fact]
    public void AbsoluteBoundsAddLeftMarginsToXAndTopMarginsToY()
    {
        var label = new Label { Margin = new Thickness(5, 10, 0, 0) };
        _ = new Grid { Margin = new Thickness(1, 2, 0, 0), Children = { label } };

        var bounds = label.GetAbsoluteBounds();

        Assert.Equal((6, 12), (bounds.X, bounds.Y));
    }
}
