/*
 * Holds a quest's id, icon file name, sort number and the name of a popup to load.
 */
using UnityEngine;

using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class QuestProto
	{
		[MappingField("quest_id", MappingFieldOption.Required)]
		public string QuestID;

		[MappingField("icon_file_name", MappingFieldOption.Optional)]
		public string IconFileName;
		/// <summary>
		/// Resolves the path through AppConfig on each read, passing IconFileName as stored; the
		/// field has no initializer, so it is null until set.
		/// </summary>
		public string IconFilePath => StaticSingleton<AppConfig>.Instance.GetQuestIconPath(IconFileName);

		[MappingField("sort_num", MappingFieldOption.Optional)]
		public int SortNum;

		[MappingField("load_popup", MappingFieldOption.Optional)]
		public string LoadPopup;
	}
}
