/*
 * Parses a script of space-separated rows into a list of talk lines and walks through it with an
 * index. Load sorts each row by its first token: "fork" and "quest" create branching lines whose
 * JumpTo entries are filled by later "branchN" rows, "c" and "r" rows are spoken lines, and any
 * other row is narration. AddLine puts colored names in for placeholders and records where the
 * color tags sit. Step asks the current line for the next index, so a fork only moves on after
 * CommitAnswer sets its choice. Load must run before Line, End or Step, and stores the name tables
 * that AddLine reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tavern.Popup {
    public class Talk {
        /// <summary>
        /// AddLine searches for these exact strings to build TagAt, so a change here changes both
        /// the color and the recorded positions.
        /// </summary>
        public static string NameOpenTag = "<color=#4A90E2FF>";
        public static string NameCloseTag = "</color>";
        private static class Keyword {
            public const string say = "<";
            public const string think = "(";
            public const string fork  = "fork";
            public const string branch = "branch";
            public const string quest  = "quest";
        }
        public List<ITalkLine> Lines;
        private int idx;
        private string[] heroName;
        private Dictionary<string, string> rivalName;

        public Talk() { }

        public ITalkLine Line { get { return Lines[idx]; } }
        public bool End {
            get {
                // True on the last line or when the next line is a Finish marker, which Load puts
                // before every branch after the first, so each branch stops instead of running
                // into the next.
                return idx >= Lines.Count - 1 || Lines[idx+1].Type == TalkLineType.Finish;
            }
        }
        public int Index { get { return idx; } }

        public void Load(string[] raw, string[] heroName, Dictionary<string, string> rivalName) {
            this.heroName = heroName;
            this.rivalName = rivalName;
            // Each row is split on single spaces with empty pieces dropped, and rows with no
            // pieces are removed, so "c1  <  hi" becomes ["c1","<","hi"].
            var trimedRaw = raw.Select(row=> row.Split(' ').Where(col => col.Length > 0).ToArray() )
                               .Where(e => e.Length > 0)
                               .ToArray();
            this.Lines = new List<ITalkLine>();
            ForkTalkLine lastFork = null;
            for (int i=0; i<trimedRaw.Length;) {
                string[] cols = trimedRaw[i];

                // template
                Func<string> getText = ()=> {
                    string text = cols[1];
                    if (cols[1].Equals(Keyword.say)) {
                        text = string.Format("「{0}」", cols[2]);
                    } else if (cols[1].Equals(Keyword.think)) {
                        text = string.Format("（{0}）", cols[2]);
                    }
                    return text;
                };

                // New line based on first char
                string newLineKey = cols[0];

                // special
                if ( newLineKey.Equals(Keyword.fork) ) {
                    // The rows after "fork" up to the first row starting with "branch" are answer
                    // texts; j counts them and sizes JumpTo. E.g. fork, yes, no, branch0 gives
                    // Answer ["yes","no"] and JumpTo of length 2, and i += j plus the final i++
                    // lands on the branch0 row.
                    lastFork = new ForkTalkLine(TalkLineType.Advice);
                    int j=0;
                    List<string> answers = new List<string>();
                    for(;
                            ! trimedRaw[i+j+1][0].StartsWith(Keyword.branch);
                        j++) {
                        answers.Add(trimedRaw[i+j+1][0]);
                    }
                    lastFork.Answer = answers.ToArray();
                    lastFork.JumpTo = new int[j];
                    Lines.Add(lastFork);
                    i += j;
                } else if ( newLineKey.Equals(Keyword.quest) ) {
                    // A quest always has two outcomes, filled by the branch0 and branch1 rows that
                    // follow.
                    lastFork = new ForkTalkLine(TalkLineType.Quest);
                    lastFork.JumpTo = new int[2];
                    Lines.Add(lastFork);
                } else if ( newLineKey.StartsWith(Keyword.branch) ) {
                    // The number after "branch" picks the JumpTo slot. E.g. "branch1" with 7 lines
                    // already loaded appends a Finish at index 7 and sets JumpTo[1] to 8, the next
                    // line to be added.
                    int idx = int.Parse(newLineKey.Substring(Keyword.branch.Length));
                    if (idx > 0){
                        Lines.Add( new FinishTalkLine() );
                    }
                    lastFork.JumpTo[idx] = Lines.Count;
                } else if ( newLineKey.StartsWith("c") ) {
                    // Only the single character after "c" is read as the hero ID, e.g. "c2" gives
                    // hero 2.
                    AddLine(getText(), int.Parse(newLineKey.Substring(1,1)), string.Empty);
                } else if ( newLineKey.StartsWith("r") ) {
                    // Rival lines use hero ID 0 and the one character after "r" as the rival key.
                    AddLine(getText(), 0, newLineKey.Substring(1,1));
                } else {
                    // Narration keeps the first token as text and hero -1, which makes TalkerGO
                    // hide name and icon.
                    AddLine(newLineKey, -1, string.Empty);
                }

                i++;
            }
            idx = 0;
        }

        public void OnLineDone() {
            if (End) {
                return;
            }
            // Only a following Advice or Quest line is moved onto here; default lines wait for
            // Step.
            if (Lines[idx+1].Type == TalkLineType.Advice) {
                idx++;
            } else if (Lines[idx+1].Type == TalkLineType.Quest) {
                idx++;
            }
        }

        public void Step() {
            // Default lines return idx+1, forks return their chosen JumpTo entry, and Finish lines
            // return idx unchanged.
            idx = Line.Step(idx);
        }

        /// <summary>
        /// Valid only while the current line is a ForkTalkLine; setting SelectedIdx makes its
        /// CanStep true.
        /// </summary>
        public void CommitAnswer(int answerIdx) {
            ((ForkTalkLine)Line).SelectedIdx = answerIdx;
        }

        public void AddLine(string text, int heroID = -1, string rivalID = "") {
            // "@c0" to "@c{n-1}" become hero names and "@r" plus a rival key becomes that rival's
            // name, all wrapped in the color tags.
            for (int i=0; i<heroName.Length; i++) {
                text = text.Replace(string.Format("@c{0}",i), string.Format("{0}{1}{2}", NameOpenTag, heroName[i], NameCloseTag));
            }
            foreach (var pair in rivalName) {
                text = text.Replace("@r"+pair.Key, string.Format("{0}{1}{2}", NameOpenTag, pair.Value, NameCloseTag));
            }

            List<TagAt> tagAt = new List<TagAt>();
            // Each pass finds an open tag from i, then the close tag after it, and moves i to that
            // close tag. E.g. "<color=#4A90E2FF>A</color>" gives OpenLT 0, OpenGT 17, CloseLT 18,
            // CloseGT 26.
            for (int i=0, j=0; i<text.Length; ) {
                j = text.IndexOf(NameOpenTag, i);
                if (j == -1) {
                    break;
                }
                i = text.IndexOf(NameCloseTag, j);
                tagAt.Add( new TagAt() {
                    OpenLT = j,
                    OpenGT = j + NameOpenTag.Length,
                    CloseLT = i,
                    CloseGT = i + NameCloseTag.Length
                });
            }

            this.Lines.Add( new DefaultTalkLine(text, heroID, rivalID, tagAt.ToArray()) );
        }

    }

    // Line
    public class DefaultTalkLine : ITalkLine {
        public DefaultTalkLine(string text, int heroID, string rivalID, TagAt[] tagAt) {
            this.Text = text;
            this.HeroID = heroID;
            this.RivalID = rivalID;
            this.TagAt = tagAt;
        }

        // Type
        public TalkLineType Type { get { return TalkLineType.Default; } }

        // Data
        public string Text { get; set; }
        public int HeroID { get; set; }
        public string RivalID { get; set; }

        // Tagging
        public bool CanStep {
            get { return true; }
        }
        public int Step(int now) {
            return now + 1;
        }
        public TagAt[] TagAt { get; set; }

    }

    public class ForkTalkLine : ITalkLine {
        public ForkTalkLine(TalkLineType type) {
            this.Type = type;
            // SelectedIdx -1 means no answer yet, which keeps CanStep false.
            SelectedIdx = -1;
        }

        // Type
        public TalkLineType Type { get; set; }

        // Data
        public string Text { get { return string.Empty; } }
        public int HeroID { get { return -1; } }
        public string RivalID { get { return string.Empty; } }
        public string[]  Answer;

        // Tagging
        public bool CanStep {
            get {
                return ! (SelectedIdx == -1);
            }
        }
        public int[] JumpTo;
        public int SelectedIdx;
        public int       Step(int now) {
            // Ignores now and jumps to the line recorded for the chosen answer.
            return JumpTo[SelectedIdx];
        }
        public TagAt[] TagAt { get { return new TagAt[0]; } }
    }

    public class FinishTalkLine : ITalkLine {
        public FinishTalkLine() {}

        // Type
        public TalkLineType Type { get { return TalkLineType.Finish; } }

        // Data
        public string Text { get { return string.Empty; } }
        public int HeroID { get { return -1; } }
        public string RivalID { get { return string.Empty; } }

        // Tagging
        public bool CanStep {
            get { return false; }
        }
        /// <summary>
        /// Returns the same index, so stepping on a Finish line never moves.
        /// </summary>
        public int Step(int now) { return now; }
        public TagAt[] TagAt { get { return new TagAt[0]; } }
    }
}
