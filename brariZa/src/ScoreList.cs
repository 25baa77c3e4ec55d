using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The namespace brariZa is a bundled collection of most 
/// helpful controls that based on c#.net framework
/// </summary>
namespace brariZa
{
    namespace Misc
    {
        /// <summary>
        /// Class ScoreList this class is for handling pretty small scorelists
        /// </summary>
        [XmlRoot("Scores")]
        public class ScoreList
        {
            /// <summary>
            /// Kept sorted by AddItem, but not by the Items setter.
            /// </summary>
            private List<PlayerScore> scores = new List<PlayerScore>();

            /// <summary>
            /// Add an item to the scorelist
            /// </summary>
            /// <param name="item">PlayerScore</param>
            public void AddItem(PlayerScore item)
            {
                scores.Add(item);

                // The list is re-sorted after each addition, so the highest points come first.
                scores.Sort();
            }

            /// <summary>
            /// The calculated Playerlist
            /// </summary>
            [XmlElement("PlayerScore")]
            public PlayerScore[] Items
            {
                get
                {
                    // Returns a copy, so changes to the array do not affect the list.
                    PlayerScore[] value = new PlayerScore[scores.Count];
                    scores.CopyTo(value);
                    return value;
                }
                set
                {
                    // A null from deserialization leaves the current entries in place.
                    if (value == null)
                    {
                        return;
                    }
                    PlayerScore[] scoreArray = value;
                    // Loaded entries replace the list as they are, in file order and without
                    // sorting.
                    scores.Clear();
                    foreach (PlayerScore item in scoreArray)
                    {
                        scores.Add(item);
                    }
                }
            }

            /// <summary>
            /// Class PlayerScore used as "row" in scorelist
            /// </summary>
            public class PlayerScore : IComparable<PlayerScore>
            {
                [XmlAttribute("name")]
                public string name;
                [XmlAttribute("points")]
                public int points;
                [XmlAttribute("gamemode")]
                public string gamemode;

                /// <summary>
                /// The parameterless constructor is needed by XmlSerializer.
                /// </summary>
                public PlayerScore()
                {
                }

                /// <summary>
                /// Erzeuge einen neuen Spielerscorewert
                /// </summary>
                /// <param name="Name"></param>
                /// <param name="GameMode"></param>
                /// <param name="Points"></param>
                public PlayerScore(string Name, string GameMode, int Points)
                {
                    name = Name;
                    points = Points;
                    gamemode = GameMode;
                }

                /// <summary>
                /// IComparable Interface
                /// </summary>
                /// <param name="other">Playerscore</param>
                /// <returns>int</returns>
                public int CompareTo(PlayerScore other)
                {
                    // The comparison is reversed (other against this) so sorting gives descending
                    // points; equal points have no fixed order.
                    int retval = other.points.CompareTo(points);
                    return retval;
                }

            }
        }
    }
}
