/*
 * Tracks one in-run mission built from a MissionProto. The constructor turns the proto's text key
 * into a display title. The game then reports progress through the level, distance, score, money,
 * attack and kill calls. Each call returns at once if the mission is already complete or its
 * MissionType does not match, so callers can send every event to every mission. When a goal is
 * reached, IsCompelte becomes true and the Title and Success views are re-synced: the title
 * becomes a success text and the success marker appears. The reward properties and the Amount and
 * RewardIcon views read straight from the proto.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Models
{
    public class MissionModel : Document
    {
        /// <summary>
        /// Text shown while the mission is incomplete. It is set only in the constructor.
        /// </summary>
        private string _title = string.Empty;
        private MissionProto _proto;
        /// <summary>
        /// Counter used only by Attack and by the counting kill types. The not-overheated attack
        /// types reset it to 0, so for them it counts a streak of consecutive attacks.
        /// </summary>
        private int _mainProgress;

        public MissionModel(MissionProto proto)
        {
            this.MissionID = proto.MissionID;
            this.IsCompelte = false;
            this._proto = proto;
            this._mainProgress = 0;
            // The text table comes from a static singleton, so the table manager must be loaded
            // before any mission is built.
            RunGameTextTable runGameText = StaticSingleton<RunGameTableManager>.Instance.RunGameTextTable;
            string textProto = string.Empty;
            // If the key has no entry, the raw key becomes the title. Otherwise the text is used
            // as a format string with {0} as MissionMainGoal and {1} as MissionSubGoal, so a text
            // of "Run {0}m" with main goal 500 gives "Run 500m".
            if (runGameText.TryGetText(this._proto.TitleTextKey, out textProto) == false)
            {
                this._title = this._proto.TitleTextKey;
            }
            else
            {
                this._title = string.Format(textProto, this._proto.MissionMainGoal, this._proto.MissionSubGoal);
            }
        }

        public string MissionID { get; private set; }
        public bool IsCompelte { get; private set; }
        public int RewardAp
        {
            get
            {
                return this._proto.RewardAp;
            }
        }
        public int RewardCash
        {
            get
            {
                return this._proto.RewardCash;
            }
        }
        public int RewardGameMoney
        {
            get
            {
                return this._proto.RewardGameMoney;
            }
        }

        /// <summary>
        /// Completes a LEVEL_UP mission once the given level reaches MissionMainGoal. With goal 10,
        /// level 9 returns and level 10 or more completes. The value is compared as given and not
        /// added up, as in the other setters.
        /// </summary>
        public void SetLevelUp(int level)
        {
            if (this.IsCompelte)
            {
                return;
            }

            if (this._proto.MissionType != MissionType.LEVEL_UP)
            {
                return;
            }

            if (this._proto.MissionMainGoal > level)
            {
                return;
            }

            this.IsCompelte = true;
            this.TrySyncAttrUIViews("Title");
            this.TrySyncAttrUIViews("Success");
        }

        /// <summary>
        /// The float distance is compared with the goal as given, so goal 1000 completes at 1000.0
        /// but not at 999.9.
        /// </summary>
        public void SetDistance(float dist)
        {
            if (this.IsCompelte)
            {
                return;
            }

            if (this._proto.MissionType != MissionType.DISTANCE)
            {
                return;
            }

            if (this._proto.MissionMainGoal > dist)
            {
                return;
            }

            this.IsCompelte = true;
            this.TrySyncAttrUIViews("Title");
            this.TrySyncAttrUIViews("Success");
        }

        /// <summary>
        /// Same pattern for SCORE missions: the passed score is checked against the goal.
        /// </summary>
        public void SetScore(int score)
        {
            if (this.IsCompelte)
            {
                return;
            }

            if (this._proto.MissionType != MissionType.SCORE)
            {
                return;
            }

            if (this._proto.MissionMainGoal > score)
            {
                return;
            }

            this.IsCompelte = true;
            this.TrySyncAttrUIViews("Title");
            this.TrySyncAttrUIViews("Success");
        }

        /// <summary>
        /// Same pattern for COIN missions, using the money total passed in.
        /// </summary>
        public void SetMoney(int money)
        {
            if (this.IsCompelte)
            {
                return;
            }

            if (this._proto.MissionType != MissionType.COIN)
            {
                return;
            }

            if (this._proto.MissionMainGoal > money)
            {
                return;
            }

            this.IsCompelte = true;
            this.TrySyncAttrUIViews("Title");
            this.TrySyncAttrUIViews("Success");
        }

        /// <summary>
        /// Counts one qualifying attack toward MissionMainGoal. The switch leaves missions that are
        /// not attack missions untouched, and each attack case returns when the attack type does
        /// not match; UP and DOWN both count as a move attack.
        /// </summary>
        public void Attack(AttackType attackType, bool isOverHeat)
        {
            if (this.IsCompelte)
            {
                return;
            }

            switch (this._proto.MissionType)
            {
                default: return;
                case MissionType.ATTACK_DEFAULT:
                    if (attackType != AttackType.DEFAULT)
                    {
                        return;
                    }
                    break;
                case MissionType.ATTACK_SKILL:
                    if (attackType != AttackType.SKILL)
                    {
                        return;
                    }
                    break;
                case MissionType.ATTACK_MOVE:
                    if (attackType != AttackType.UP && attackType != AttackType.DOWN)
                    {
                        return;
                    }
                    break;
                // For the not-overheated types, an overheated matching attack clears the streak
                // instead of counting. With goal 5, four counted attacks followed by an overheated
                // one drop progress back to 0.
                case MissionType.ATTACK_DEFAULT_NOT_OVERHEATED:
                    if (attackType != AttackType.DEFAULT)
                    {
                        return;
                    }
                    if (isOverHeat == true)
                    {
                        this._mainProgress = 0;
                        return;
                    }
                    break;
                case MissionType.ATTACK_MOVE_NOT_OVERHEATED:
                    if (attackType != AttackType.UP && attackType != AttackType.DOWN)
                    {
                        return;
                    }
                    if (isOverHeat == true)
                    {
                        this._mainProgress = 0;
                        return;
                    }
                    break;
            }

            // Progress grows by one per accepted call, so with goal 3 the third accepted attack
            // completes the mission.
            this._mainProgress++;

            if (this._proto.MissionMainGoal > this._mainProgress)
            {
                return;
            }
            
            this.IsCompelte = true;
            this.TrySyncAttrUIViews("Title");
            this.TrySyncAttrUIViews("Success");
        }

        /// <summary>
        /// Handles a kill event. KILL_ALL, KILL_COMBO, KILL_BONUS and HUNT_HEAVY accept any kill
        /// type. KILL_DEFAULT, KILL_SKILL and KILL_MOVE accept only their matching AttackType, with
        /// UP or DOWN for move. Any other mission type returns.
        /// </summary>
        public void Kill(AttackType killType, int combo, int bonus)
        {
            if (this.IsCompelte)
            {
                return;
            }

            switch (this._proto.MissionType)
            {
                default: return;
                case MissionType.KILL_ALL:
                case MissionType.KILL_COMBO:
                case MissionType.KILL_BONUS:
                case MissionType.HUNT_HEAVY:
                    break;
                case MissionType.KILL_DEFAULT:
                    if (killType != AttackType.DEFAULT)
                    {
                        return;
                    }
                    break;
                case MissionType.KILL_SKILL:
                    if (killType != AttackType.SKILL)
                    {
                        return;
                    }
                    break;
                case MissionType.KILL_MOVE:
                    if (killType != AttackType.UP && killType != AttackType.DOWN)
                    {
                        return;
                    }
                    break;
            }

            // KILL_COMBO and KILL_BONUS do not count kills. They complete as soon as a single
            // event carries a combo or bonus value that reaches MissionMainGoal.
            if (this._proto.MissionType == MissionType.KILL_COMBO)
            {
                if (this._proto.MissionMainGoal > combo)
                {
                    return;
                }
            }
            else if (this._proto.MissionType == MissionType.KILL_BONUS)
            {
                // A KILL_BONUS event whose bonus equals its combo is ignored before the goal
                // check. Combo 4 with bonus 4 returns even with goal 3, while combo 4 with bonus 6
                // completes goal 5.
                if(combo == bonus)
                {
                    return;
                }
                if (this._proto.MissionMainGoal > bonus)
                {
                    return;
                }
            }
            else
            {
                // All other accepted types, KILL_ALL and HUNT_HEAVY included, count one per kill,
                // as Attack does.
                this._mainProgress++;
                if (this._proto.MissionMainGoal > this._mainProgress)
                {
                    return;
                }
            }

            this.IsCompelte = true;
            this.TrySyncAttrUIViews("Title");
            this.TrySyncAttrUIViews("Success");
        }

        /// <summary>
        /// Maps named attributes onto UI views. Unknown names fall through to the base Document
        /// handler.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                default: return base._TrySyncUIView(attrName, view);
                case "Title":
                    // Once complete, the title label switches to the localized text for
                    // Mission.SucceedInGame. This is why every completion path re-syncs Title.
                    if(this.IsCompelte)
                        return this._TrySetLabel(view, StringHelper.GetText("Mission.SucceedInGame"));
                    else
                        return this._TrySetLabel(view, this._title);
                case "Success":
                    // Success is a visibility toggle rather than a label.
                    view.gameObject.SetActive(this.IsCompelte);
                    return true;
                case "Amount":
                    {
                        // Only one reward is shown: the first non-zero value among RewardAp,
                        // RewardCash and RewardGameMoney. If all are zero, 0 is shown. RewardIcon
                        // uses the same order, so the icon and amount stay matched.
                        int amount = 0;
                        if (this._proto.RewardAp != 0)
                        {
                            amount = this._proto.RewardAp;
                        }
                        else if (this._proto.RewardCash != 0)
                        {
                            amount = this._proto.RewardCash;
                        }
                        else if (this._proto.RewardGameMoney != 0)
                        {
                            amount = this._proto.RewardGameMoney;
                        }
                        return this._TrySetLabel(view, StringHelper.GetText("Format.X", amount));
                    }
                case "RewardIcon":
                    {
                        // With no non-zero reward, the sprite name stays empty.
                        string sprite = string.Empty;
                        if (this._proto.RewardAp != 0)
                        {
                            sprite = "icon_wing";
                        }
                        else if (this._proto.RewardCash != 0)
                        {
                            sprite = "icon_crystal_and";
                        }
                        else if (this._proto.RewardGameMoney != 0)
                        {
                            sprite = "icon_money";
                        }
                        // A view without a UISprite is left unchanged, yet this case still returns
                        // true.
                        var spriteComp = view.GetComponent<UISprite>();
                        if (spriteComp != null)
                        {
                            // Anchors are reset before the sprite is swapped. MakePixelPerfect
                            // then sizes the widget to the new sprite.
                            spriteComp.ResetAnchors();
                            spriteComp.spriteName = sprite;
                            spriteComp.MakePixelPerfect();
                        }
                        return true;
                    }
            }

        }


    }
}
