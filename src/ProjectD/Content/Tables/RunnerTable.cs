/*
 * Holds the mapped runner protos and an id lookup built from them; MakePrimaryDict must run after
 * mapping before TryGetRunnerProto can find anything.
 */
using Telreto;
using Telreto.ObjectMapper;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Tables
{
	[Mappable]
	public class RunnerTable
	{
		#region private members

		[MappingField("runners", MappingFieldOption.Required)]
		RunnerProto[] _runnerProtos = null;

		System.Collections.Generic.Dictionary<string, RunnerProto> _runnerIDProtoDict
			= new System.Collections.Generic.Dictionary<string, RunnerProto>();

		#endregion

		#region Methods

		public void MakePrimaryDict()
		{
			_runnerIDProtoDict.Clear();

			if (0 == _runnerProtos.Length)
			{
				return;
			}

			foreach (var toAdd in _runnerProtos)
			{
				// Dictionary.Add throws on a repeated RunnerID, so the ids in the table must be
				// unique.
				_runnerIDProtoDict.Add(toAdd.RunnerID, toAdd);
			}
		}

		public RunnerProto[] GetAllRunnerProt()
		{
			return _runnerProtos;
		}

		public bool TryGetRunnerProto(string runnerID, out RunnerProto outProto)
		{
			// Any miss, including one before the lookup is built, returns false with a null proto.
			if (false == _runnerIDProtoDict.ContainsKey(runnerID))
			{
				outProto = null;
				return false;
			}

			outProto = _runnerIDProtoDict[runnerID];
			return true;
		}

		#endregion
	}
}
