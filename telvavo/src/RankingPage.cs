/*
 * Holds one page of leaderboard rows with their positions, finds a row by position, and estimates
 * where a given score would rank against the page.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using ProjectMercury;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using velralix;
using telvavo;

namespace telvavo
{
  public class RankingLine
  {
    public int Pos;
    public string Name = "";
    public int Score;
    public int Time;
    public int Caught;
    public int Shots;

    public RankingLine(int pos, string name, int score, int time, int caught, int shots)
    {
      Pos = pos;
      Name = name;
      Score = score;
      Time = time;
      Caught = caught;
      Shots = shots;
    }

  }

  public class RankingPage
  {
    public int GameVersion;
    public List<RankingLine> Lines = new List<RankingLine>();
    public int LocalPlayerRank = -1;

    /// <summary>
    /// Scans from the last line upward and stops at the first line that beats the score, ranking
    /// just below it. For example, with positions 1 to 3 scoring 900, 500 and 300, a score of 400
    /// gives rank 3 and 100 points to go. If no line beats it, rank is 1 and next_rank_in_pts stays
    /// -1.
    /// </summary>
    public void FindEstimatedCurrentRank(int score, out int rank, out int next_rank_in_pts)
    {
      rank = -1;
      next_rank_in_pts = -1;
      for (int i = Lines.Count-1; i >= 0; i--)
      {
        RankingLine l = Lines[i];
        if (score < l.Score)
        {
          rank = l.Pos + 1;
          next_rank_in_pts = l.Score - score;
          break;
        }
      }
      if (rank == -1)
      {
        rank = 1;
      }
    }

    /// <summary>
    /// Returns the index of the line at position pos, or -1.
    /// </summary>
    public int FindLineIndexFromPos(int pos)
    {
      for (int i = 0; i < Lines.Count; i++)
      {
        if (Lines[i].Pos == pos)
          return i;
      }
      return -1;
    }
  }
}
