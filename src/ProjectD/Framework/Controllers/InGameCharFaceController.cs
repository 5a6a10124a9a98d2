using System;
using System.Collections;
using System.Collections.Generic;

using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Content.Events;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers
{


/// <summary>
/// 인게임에서 캐릭터가 가지는 표정을 제어하는 컨트롤러
/// </summary>
public class InGameCharFaceController : BaseBehaviour
{
  protected CharacterModel _charModel;
  protected CharacterView _charView;

  /// <summary>
  /// 캐릭터 모델을 바인딩
  /// </summary>
  /// <param name="model"></param>
  public void BindModel(CharacterModel model)
  {
    _charModel = model;
  }

  /// <summary>
  /// 캐릭터 뷰를 바인딩
  /// </summary>
  /// <param name="charView"></param>
  public void BindView(CharacterView charView)
  {
    _charView = charView;
  }

  /// <summary>
  /// 초기화 시점에 호출됨
  /// </summary>
  protected override void _OnAwake()
  {
    base._OnAwake();

    ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
    ObjectEventManager.RegisterEvent<ActorWoundedObjectEvent>(_OnActorWounded);
    ObjectEventManager.RegisterEvent<TeamDefeatedObjectEvent>(_OnTeamDefeated);
  }

  /// <summary>
  /// 파괴 시점에 호출됨
  /// </summary>
  protected override void _OnDestroy()
  {
    ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
    ObjectEventManager.UnregisterEvent<ActorWoundedObjectEvent>(_OnActorWounded);
    ObjectEventManager.UnregisterEvent<TeamDefeatedObjectEvent>(_OnTeamDefeated);

    base._OnDestroy();
  }

  /// <summary>
  /// 캐릭터의 사망 이벤트 처리시 호출 됨
  /// </summary>
  /// <param name="charDiedEvent"></param>
  private void _OnCharacterDied(CharacterDiedObjectEvent charDiedEvent)
  {
    // Inactive objects cannot start coroutines, so dead or hidden characters are skipped.
    if (gameObject.activeInHierarchy == false)
    {
      return;
    }

    if (_charView == null)
    {
      return;
    }

    if (charDiedEvent.CharacterModel.ObjectID == _charModel.ObjectID)
    {
      _charView.PlayFace("dead", true);
    }
    else
    {
      if (charDiedEvent.CharacterModel.TeamID == _charModel.TeamID)
      {
        // 같은 팀원이 죽을 경우

        if (charDiedEvent.CharacterModel.ObjectID != _charModel.ObjectID)
        {
          // 본인을 제외한 같은 팀원이 죽었을 경우
          StartCoroutine(_PlayTeamDiedFace());
        }
      }
      else
      {
        if(_charModel.TeamModel.EnemyTeamIDs.Contains(charDiedEvent.CharacterModel.TeamID))
        {
          // 로봇 팀이 적을 처치했을 경우
          if (_charModel.TeamModel.PlayerID == "ROBOT" && _charModel.IsAlive == true)
          {
            _charView.PlayFace("enemy_killed", true);
          }
        }
      }
    }
  }

  /// <summary>
  /// 캐릭터가 피해를 입었을 경우 처리해주는 함수
  /// </summary>
  /// <param name="actorEvent"></param>
  private void _OnActorWounded(ActorWoundedObjectEvent actorEvent)
  {
    if (gameObject.activeInHierarchy == false)
    {
      return;
    }

    if (_charView == null)
    {
      return;
    }

    // A face that is already playing, such as a skill face, takes priority over the wounded face.
    if(_charView.IsFacePlaying())
    {
      // 스킬 전용 표정을 짓고 있는 상태
      return;
    }

    if (actorEvent.ActorModel.ObjectID != _charModel.ObjectID)
    {
      return;
    }

    // 치명타 여부에 맞춰 Wounded 표정을 짓도록 하자
    if (actorEvent.IsCritical)
    {
      _charView.PlayFace("critical_wounded", false);
    }
    else
    {
      _charView.PlayFace("wounded", false);
    }
  }

  private IEnumerator _PlayTeamDiedFace()
  {
    if (_charView == null)
    {
      yield break;
    }

    if(_charView.IsFacePlaying() == true)
    {
      // 스킬 전용 표정을 짓고 있는 경우
      yield break;
    }

    _charView.PlayFace("party_dead", true);

    // The angry face follows only after the party_dead face has finished.
    while (_charView.IsFacePlaying())
    {
      yield return null;
    }

    _charView.PlayFace("party_dead_angry", true);
  }

  private void _OnTeamDefeated(TeamDefeatedObjectEvent e)
  {
    // The team with the same IsHumanTeam flag as the defeated team shows "dead", and the other
    // shows "win". Controllers without a bound view are skipped.
    if (_charView == null)
    {
      return;
    }

    if(_charModel.TeamModel.IsHumanTeam == e.TeamModel.IsHumanTeam)
    {
      _charView.PlayFace("dead", true);
    }
    else
    {
      _charView.PlayFace("win", true);
    }
  }
}

} // namespace Telreto.ProjectD.Framework.Controllers
