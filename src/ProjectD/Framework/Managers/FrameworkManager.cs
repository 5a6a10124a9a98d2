/*
 * Startup singleton that loads application configuration: on start it merges a user config file
 * into the AppConfig instance, sets the debug verbose level, registers locale resource paths,
 * picks the text type from the system language and pushes the position tolerance to the tweener
 * and actor models. Start reports FAILED only if _TryLoadAppConfigs returns false.
 */
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Telreto.ObjectMapper;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Parsers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tweeners;

namespace Telreto.ProjectD.Framework.Managers
{
  public class FrameworkManager : BehaviourSingleton<FrameworkManager>
  {
    #region Behaviour methods

    protected override string _OnRepresent()
    {
      return string.Join("\n", new string[] {
        "verbose_level:" + StaticSingleton<AppConfig>.Instance.VerboseLevel
      });
    }

    protected override void _OnAwake()
    {
      _RegisterPrerequisiteBehaviour();
    }

    protected override void _OnDestroy()
    {
      _UnregisterPrerequisiteBehaviour();
    }

    /// <summary>
    /// _TryLoadAppConfigs returns true on every path, even when the user config cannot be read, so
    /// this reaches SUCCEEDED in practice.
    /// </summary>
    protected override IEnumerator _OnStart(System.Action<BaseBehaviour.StartState> onResult)
    {
      if (!_TryLoadAppConfigs())
      {
        onResult(StartState.FAILED);
        yield break;
      }
      
      onResult(StartState.SUCCEEDED);
      yield return null;
    }

    #endregion
    #region FrameworkManager implements

    private bool _TryLoadAppConfigs()
    {
      var appConfig = StaticSingleton<AppConfig>.Instance;
      // The merge result is ignored; a missing or non-object user config leaves the defaults, and
      // every later step reads the resulting values.
      _TryMergeAppConfig(appConfig, appConfig.UserConfigPath);

      DebugHelper.SetVerboseLevel(appConfig.VerboseLevel);
      DebugHelper.LoadPref();

      var resourceManager = BehaviourSingleton<ResourceManager>.Instance;

      // The current locale's path is added first, then the Locales list in reverse; which addition
      // wins depends on AddPriorityAcesssPath, so reordering these calls can change which locale's
      // files are found.
      var localeCodePath = Path.Combine(appConfig.LocalesPath, appConfig.LocaleCode);
      resourceManager.AddPriorityAcesssPath(localeCodePath);


      // 솔직히 locales의 order는 필요가 없다.. 굳이 관리할 필요도 없고.
      if (appConfig.Locales != null)
      {
        foreach (var locale in Enumerable.Reverse(appConfig.Locales))
        {
          var localePath = Path.Combine(appConfig.LocalesPath, locale);
          resourceManager.AddPriorityAcesssPath(localePath);
        }
      }

      var textType = LocaleCodeParser.Parse(Application.systemLanguage);
      TextProto.SetTextType(textType);

      // Tweeners and actor models share one tolerance, keeping their position checks consistent.
      PositionTweener.SetErrorTolerance(appConfig.PositionErrorTolerance);
      Models.ActorModel.SetErrorTolerance(appConfig.PositionErrorTolerance);

      return true;
    }

    /// <summary>
    /// Returns false when the text cannot be loaded or the JSON is not an object; otherwise the
    /// dictionary's values are merged onto the given instance in place.
    /// </summary>
    private bool _TryMergeAppConfig(AppConfig appConfig, string configPath)
    {
      string appConfigText;
      if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadText(configPath, out appConfigText))
      {
        return false;
      }

      var rawAppConfig = MiniJson.Deserialize(appConfigText) as IDictionary;
      if (rawAppConfig == null)
      {
        return false;
      }

      var objOperator = new CollectionObjectOperator();
      objOperator.Merge(appConfig, rawAppConfig);
      
      return true;
    }

    #endregion
  }
}
