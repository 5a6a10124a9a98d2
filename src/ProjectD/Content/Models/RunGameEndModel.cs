/*
 * Holds the results shown after a run (score, best score, money and distance) and pushes them into
 * UI views. It also holds the player's ranking and the neighbouring rankers. Run values are fixed
 * at construction. Rank, neighbour scores and names arrive later through setters that re-sync only
 * their own views. -1 marks a rank or neighbour score not yet known, and views with such values
 * show an empty label. Neighbour views replay their tween from the start on each sync, so each
 * setter call animates them again.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Telreto.ProjectD.Content.Models
{
    public class RunGameEndModel : Document
    {
        private int _curScore;
        private int _bestScore;
        private int _curRanking;
        private int _curMoney;
        private float _curDist;
        private string _userName = string.Empty;
        private int _prevRankerScore;
        private string _prevRankerName = string.Empty;
        private int _nextRankerScore;
        private string _nextRankerName = string.Empty;

        public RunGameEndModel(int score, int bestScore, int money, float dist)
        {
            this._curScore = score;
            this._bestScore = bestScore;
            this._curMoney = money;
            this._curDist = dist;
            // The rank and both neighbour scores start at -1 until SetRankScore supplies them.
            this._curRanking = -1;
            this._userName = string.Empty;
            this._prevRankerScore = -1;
            this._prevRankerName = string.Empty;
            this._nextRankerScore = -1;
            this._nextRankerName = string.Empty;
        }

        /// <summary>
        /// True when the current score equals or beats the stored best. With best 1200 and score
        /// 1200 it is true, so a best already updated with this run's score still counts.
        /// </summary>
        public bool IsBestScored
        {
            get
            {
                return _bestScore <= _curScore;
            }
        }

        /// <summary>
        /// The neighbours are Unity SocialPlatforms IScore entries. A missing neighbour is stored
        /// as -1, and a present one has its value narrowed to int.
        /// </summary>
        public void SetRankScore(int rank, IScore prevScore, IScore nextScore)
        {
            this._curRanking = rank;
            if (prevScore == null)
            {
                this._prevRankerScore = -1;
            }
            else
            {
                this._prevRankerScore = (int)prevScore.value;
            }

            if (nextScore == null)
            {
                this._nextRankerScore = -1;
            }
            else
            {
                this._nextRankerScore = (int)nextScore.value;
            }

            // Rank and the neighbour rank and score views are re-synced here.
            this.TrySyncAttrUIViews("Rank");
            this.TrySyncAttrUIViews("PrevRank");
            this.TrySyncAttrUIViews("PrevScore");
            this.TrySyncAttrUIViews("NextRank");
            this.TrySyncAttrUIViews("NextScore");
        }

        /// <summary>
        /// Each name setter re-syncs only its own name view.
        /// </summary>
        public void SetUserName(string name)
        {
            this._userName = name;

            this.TrySyncAttrUIViews("UserName");
        }

        public void SetPrevRankerName(string name)
        {
            this._prevRankerName = name;

            this.TrySyncAttrUIViews("PrevName");
        }

        public void SetNextRankerName(string name)
        {
            this._nextRankerName = name;

            this.TrySyncAttrUIViews("NextName");
        }


        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                default: return base._TrySyncUIView(attrName, view);
                case "Score":
                    {
                        return this._TrySetLabel(view, this._curScore.ToString());
                    }
                case "BestScore":
                    {
                        return this._TrySetLabel(view, this._bestScore.ToString());
                    }
                case "Money":
                    {
                        return this._TrySetLabel(view, this._curMoney.ToString());
                    }
                case "MoveDist":
                    {
                        // Distance is truncated toward zero for display, so 152.9 shows 152.
                        int valueUI = (int)this._curDist;
                        return this._TrySetLabel(view, valueUI.ToString());
                    }
                case "UserName":
                    {
                        return this._TrySetLabel(view, this._userName);
                    }
                case "Rank":
                    {
                        // A rank of 0 or below, including the initial -1, shows an empty label.
                        if (this._curRanking > 0)
                        {
                            return this._TrySetLabel(view, this._curRanking.ToString());
                        }
                        return this._TrySetLabel(view, string.Empty);
                    }
                case "PrevRank":
                    {
                        // The tween is replayed from its start before the label is set, even when
                        // the label ends up empty.
                        var tween = MRTweenerHelper.FindTweener(view);
                        if (tween != null)
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }

                        // The previous rank shows as current rank minus 1 only when the previous
                        // score is positive, so rank 5 shows 4. The name has no effect on this.
                        if (this._prevRankerScore > 0)
                        {
                            return this._TrySetLabel(view, (this._curRanking - 1).ToString());
                        }
                        return this._TrySetLabel(view, string.Empty);
                    }
                case "PrevScore":
                    {
                        var tween = MRTweenerHelper.FindTweener(view);
                        if (tween != null)
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }

                        // A stored score of -1 or 0 shows an empty label.
                        if (this._prevRankerScore > 0)
                        {
                            return this._TrySetLabel(view, this._prevRankerScore.ToString());
                        }
                        return this._TrySetLabel(view, string.Empty);
                    }
                case "PrevName":
                    {
                        var tween = MRTweenerHelper.FindTweener(view);
                        if (tween != null)
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }

                        // Names are shown as set, with no score check, so a name set for a missing
                        // neighbour still appears.
                        return this._TrySetLabel(view, this._prevRankerName);
                    }
                case "NextRank":
                    {
                        var tween = MRTweenerHelper.FindTweener(view);
                        if (tween != null)
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }

                        // The next rank is current rank plus 1 under the same positive-score rule,
                        // so rank 5 shows 6.
                        if (this._nextRankerScore > 0)
                        {
                            return this._TrySetLabel(view, (this._curRanking + 1).ToString());
                        }
                        return this._TrySetLabel(view, string.Empty);
                    }
                case "NextScore":
                    {
                        var tween = MRTweenerHelper.FindTweener(view);
                        if (tween != null)
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }

                        // As with PrevScore, the label is empty unless the score is above 0.
                        if (this._nextRankerScore > 0)
                        {
                            return this._TrySetLabel(view, this._nextRankerScore.ToString());
                        }
                        return this._TrySetLabel(view, string.Empty);
                    }
                case "NextName":
                    {
                        var tween = MRTweenerHelper.FindTweener(view);
                        if (tween != null)
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }

                        return this._TrySetLabel(view, this._nextRankerName);
                    }
            }
        }
    }
}
