/*
 * Tracks one session's games, deduplicated by key, together with each game's rating before and
 * after, inferred from rating readings interleaved with added games. Reset starts a new session at
 * the current rating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace TavernLens {
 public class SessionData {
  public Dictionary<string,RatingChange> Ratings = new Dictionary<string,RatingChange>();
  public int RatingGameCount;public string Started=DateTime.UtcNow.ToString("o");public int? StartRating,CurrentRating;public List<MatchRecord> Games=new List<MatchRecord>();
  public void Add(MatchRecord r){if(!Games.Any(g=>g.key==r.key))Games.Add(r);}
  public void ApplyRating(int value){
   if(!CurrentRating.HasValue){StartRating=CurrentRating=value;RatingGameCount=Games.Count;return;}
   if(!StartRating.HasValue)StartRating=CurrentRating;
   // A change is stored only when exactly one game was added since the last reading. A repeated
   // reading with no new game updates that game's After.
   if(Games.Count>0){var key=Games.Last().key;if(Games.Count==RatingGameCount+1)Ratings[key]=new RatingChange{Before=CurrentRating.Value,After=value};else if(Games.Count==RatingGameCount&&Ratings.ContainsKey(key))Ratings[key].After=value;}
   CurrentRating=value;RatingGameCount=Games.Count;
  }
  public void Reset(){Ratings.Clear();RatingGameCount=0;Games.Clear();StartRating=CurrentRating;Started=DateTime.UtcNow.ToString("o");}
 }
}
