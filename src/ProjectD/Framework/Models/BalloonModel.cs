/*
 * Describes one balloon: its type, text, optional sub text and colour markup, and whether it
 * follows a target object or sits at a fixed position. Views pick up changes through
 * TrySyncAttrUIViews, and SyncSequenceText reveals SequenceBalloonText progressively from a ratio.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using System;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
  public class BalloonModel : Document
  {
    public BalloonType BalloonType;
    public string BalloonText;

    public float SequenceBalloonDuration = 2.5f;
    public string SequenceBalloonText;

    public string BalloonSubText;
    public ElementalType ElementalType;

    public string TargetObjID;
    public int TargetCoordY;

    public bool UseColoredText = false;
    public string UseColorBBCode;

    private bool _isSyncAnchorPosition = true;

    public BalloonModel()
    {
    }

    public bool IsSyncAnchorPosition
    {
      get { return _isSyncAnchorPosition; }
    }

    public Vector3 NoneAnchoredPosition { get; private set; }

    /// <summary>
    /// Clears the target ID and stops anchor syncing, so the balloon stays at the given position.
    /// </summary>
    public void SetNoneAnchoredBalloon(Vector3 position)
    {
      this.TargetObjID = string.Empty;
      this.NoneAnchoredPosition = position;
      _isSyncAnchorPosition = false;
    }

    public bool IsBalloonTypes(params BalloonType[] balloonTypes)
    {
      foreach (var balloonType in balloonTypes)
      {
        if (this.BalloonType.Equals(balloonType) == true)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Syncs the full sequence text to the views once and then clears it, leaving BalloonText empty
    /// before the reveal starts.
    /// </summary>
    public void PreloadSequenceText()
    {
      this.BalloonText = this.SequenceBalloonText;
      this.TrySyncAttrUIViews("Text");
      this.BalloonText = string.Empty;
      this.TrySyncAttrUIViews("Text");
    }

    public void SyncSequenceText(float ratio)
    {
      if (string.IsNullOrEmpty(this.SequenceBalloonText))
      {
        return;
      }

      // The ratio is stretched by 1.15 so the whole text shows before the ratio reaches 1: 20
      // characters at ratio 0.5 show 11, and from 0.87 on all 20 show; Mathf.Min keeps the length
      // within the text.
      var safeRatio = ratio * 1.15f;
      var safeLength = (int)(this.SequenceBalloonText.Length * safeRatio);
      safeLength = Mathf.Min(safeLength, this.SequenceBalloonText.Length);
      this.BalloonText = this.SequenceBalloonText.Substring(0, safeLength);

      this.TrySyncAttrUIViews("Text");
    }

    protected override bool _TrySyncUIView(string attrName, UIView view)
    {
      switch (attrName)
      {
        case "Text":
          // The colour code is put in front and [-], which ends a colour tag in NGUI label markup,
          // is appended.
          if (this.UseColoredText)
            return _TrySetLabel(view, $"{UseColorBBCode}{this.BalloonText}[-]");
          else
            return _TrySetLabel(view, this.BalloonText);
        case "SubText":
          if (this.UseColoredText)
            return _TrySetLabel(view, $"{UseColorBBCode}{this.BalloonSubText}[-]");
          else
            return _TrySetLabel(view, this.BalloonSubText);
      }
      return base._TrySyncUIView(attrName, view);
    }
  }
}
