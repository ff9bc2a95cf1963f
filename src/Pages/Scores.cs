/*
 * Declares two SQLite-mapped record types: ScoreLog holds a short array, and Scores, stored in
 * table "Scores_", holds each video's wrap-up and impact scores.
 */
using System;
using System.Linq;
using SQLite;

namespace MimeTor.Pages;

public class ScoreLog
{
    [PrimaryKey, AutoIncrement] public int index { get; set; }
    public string? Name { get; set; }
    public string? Coach { get; set; }
    private short[] D;
    /// <summary>
    /// The setter stores a copy made with ToArray, so later changes to the caller's array don't
    /// reach D, and a null value throws.
    /// </summary>
    public short[] Data { get => D; set => D = value.ToArray(); }
}

[Table("Scores_")]
public class Scores
{
    [PrimaryKey, AutoIncrement] public int Index { get; set; }
    public int studId { get; set; }
    public DateTime Date { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// New instances start with an empty string rather than null.
    /// </summary>
    public string? Coach { get; set; } = "";
    public int Wrapupscore { get; set; }
    public int Impactscore { get; set; }
    public string? Videofile { get; set; }
    public string? VideoName { get; set; }
}
