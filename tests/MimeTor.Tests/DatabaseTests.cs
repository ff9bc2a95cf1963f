using MimeTor;
using MimeTor.Pages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MimeTor.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task SavesAPlayerAndScoresAndReadsThemBackByNumber()
    {
        var db = new PlayerDatabase(Path.Combine(Directory.CreateTempSubdirectory().FullName, Constants.DatabaseFilename));
        await db.SavePlayerAsync(new Player { studId = 7, Name = "Smith", FirstName = "Ann" });
        await db.SaveScoresAsync(new Scores { studId = 7, Impactscore = 80, Wrapupscore = 60 });
        await db.SaveScoresAsync(new Scores { studId = 7, Impactscore = 50, Wrapupscore = 90 });
        await db.SaveScoresAsync(new Scores { studId = 8, Impactscore = 10, Wrapupscore = 10 });

        Assert.Equal("Smith", (await db.GetPlayerAsyncStudID(7)).Name);
        var scores = await db.GetScoresAsyncMore(7);
        Assert.Equal([80, 50], scores.Select(s => s.Impactscore));
        Assert.Equal([60, 90], scores.Select(s => s.Wrapupscore));
    }
}
