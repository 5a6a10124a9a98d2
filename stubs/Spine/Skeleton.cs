// Stand-in for spine-csharp's Spine.Skeleton (Spine runtime 2.x-3.0): one skeleton instance made
// from placeholder SkeletonData. Like the data, it has every bone, slot and attachment asked for by
// a non-empty name; bones stay at the origin and slots start with no attachment. Only the slots are
// kept, as only they hold state (the attachment shown).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		private readonly SkeletonData _data;
		private readonly List<Slot> _slots = new List<Slot>();

		public Skeleton(SkeletonData data)
		{
			_data = data;
		}

		internal SkeletonData Data { get { return _data; } }

		public bool FlipX { get; set; }

		/// <summary>
		/// Seconds the skeleton has been updated for, time scale included.
		/// </summary>
		public float Time { get; private set; }

		internal void Update(float delta)
		{
			Time += delta;
		}

		public Bone FindBone(string boneName)
		{
			if (string.IsNullOrEmpty(boneName))
			{
				return null;
			}

			return new Bone();
		}

		public Slot FindSlot(string slotName)
		{
			if (string.IsNullOrEmpty(slotName))
			{
				return null;
			}

			foreach (Slot slot in _slots)
			{
				if (slot.Name == slotName)
				{
					return slot;
				}
			}

			var placeholder = new Slot(slotName);
			_slots.Add(placeholder);
			return placeholder;
		}

		public Attachment GetAttachment(string slotName, string attachmentName)
		{
			if (string.IsNullOrEmpty(slotName) || string.IsNullOrEmpty(attachmentName))
			{
				return null;
			}

			return new Attachment(attachmentName);
		}

		/// <summary>
		/// Shows the named attachment in the slot; a null name empties the slot. Throws
		/// ArgumentException when the slot or the attachment is not found.
		/// </summary>
		public void SetAttachment(string slotName, string attachmentName)
		{
			Slot slot = FindSlot(slotName);
			if (slot == null)
			{
				throw new ArgumentException("Slot not found: " + slotName, "slotName");
			}

			Attachment attachment = null;
			if (attachmentName != null)
			{
				attachment = GetAttachment(slotName, attachmentName);
				if (attachment == null)
				{
					throw new ArgumentException("Attachment not found: " + attachmentName + ", for slot: " + slotName, "attachmentName");
				}
			}
			slot.attachment = attachment;
		}
	}
}
