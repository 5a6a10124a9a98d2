/*
 * Bit flags for debug categories, so several can be combined with bitwise OR.
 */
namespace Telreto
{
	using System;

	[Flags]
	public enum DebugTag
	{
		NONE 					= 0,
		API 					= (1 << 0),
		UI 						= (1 << 1),
		SOUND 					= (1 << 2),
		INGAME_SKILL 			= (1 << 3),
		INGAME_FX 				= (1 << 4),
		INGAME_LOADING 			= (1 << 5),
		INGAME_ACTION 			= (1 << 6),
		HEX_MAP 				= (1 << 7),
		WAVE_CONTROLLER 		= (1 << 8),
		/// <summary>
		/// 0x7FFFFFFF sets bits 0 to 30, covering every defined flag and keeping the sign bit
		/// clear.
		/// </summary>
		All 					= 0x7FFFFFFF,
	}
}
