/*
 * Base for world-stage controllers: it stores the IWorldStageControllable given to
 * BindWorldStageControllable, then calls the _OnBindWorldStageControllable hook, so subclasses see
 * the property already set.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Interfaces;

namespace Telreto.ProjectD.Framework.Controllers 
{
	public class WorldObjectController : BaseBehaviour 
	{
		public void BindWorldStageControllable(IWorldStageControllable worldStageControllable)
		{
			WorldStageControllable = worldStageControllable;

			_OnBindWorldStageControllable(worldStageControllable);
		}

		protected virtual void _OnBindWorldStageControllable(IWorldStageControllable worldSpaceControllable)
		{
		}

		#region Getter&Setter

		public IWorldStageControllable WorldStageControllable { get; private set; }

		/// <summary>
		/// Reads the AppConfig singleton on every access.
		/// </summary>
		protected AppConfig _AppConfig { get { return AppConfig.Instance; } }

		#endregion
	}
}
