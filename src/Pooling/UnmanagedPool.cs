/*
 * Keeps a growable array of Variant slots in 64-slot pages and a list of native memory blocks,
 * each tagged with a slot key. Reserve sets top, which bounds GetSlot and SetSlot, clears object
 * slots just past it, and frees each block whose key exceeds the new top. Allocate orders blocks
 * by falling key, so freeing only looks at the front of the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Runtime.Members;

namespace Pooling
{
	internal class UnmanagedPool
	{
		public Variant GetSlot(uint index)
		{
			if (index > this.top)
			{
				return Variant.Empty;
			}
			// Page is index / 64 and slot is index % 64, so index 130 reads page 2, slot 2.
			uint page = index >> 6;
			return this.pages[(int)page][(int)(index & 63U)];
		}

		public void SetSlot(uint index, Variant value)
		{
			if (index <= this.top)
			{
				uint page = index >> 6;
				this.pages[(int)page][(int)(index & 63U)] = value;
			}
		}

		public void Reserve(uint index)
		{
			if (index > int.MaxValue)
			{
				throw new StackOverflowException();
			}
			uint page = index >> 6;
			if (page >= this.pages.Count)
			{
				while (page >= this.pages.Count)
				{
					this.pages.Add(new Variant[64]);
				}
			}
			else
			{
				// Trims the list so at most one page follows the reserved page; with page 1 and
				// five pages, two are removed.
				while (page < this.pages.Count - 2)
				{
					this.pages.RemoveAt(this.pages.Count - 1);
				}
			}
			uint slot = (index & 63U) + 1U;
			Variant[] array = this.pages[(int)page];
			// Clears slots after index while they hold an object, stopping at the first without
			// one, and goes on into the next page only if this run reached the page's end.
			while (slot < (uint)array.Length && array[(int)slot].GetObjectValue() != null)
			{
				array[(int)(slot++)] = Variant.Empty;
			}
			if (slot == (uint)array.Length && page + 1U < this.pages.Count)
			{
				slot = 0U;
				array = this.pages[(int)(page + 1U)];
				while (slot < (uint)array.Length && array[(int)slot].GetObjectValue() != null)
				{
					array[(int)(slot++)] = Variant.Empty;
				}
			}
			this.top = index;
			this.ReleaseAbove();
		}

		private void ReleaseAbove()
		{
			while (this.head != null && this.head.Key > this.top)
			{
				this.head = this.head.ReleaseHandle();
			}
		}

		public IntPtr Allocate(uint key, uint size)
		{
			UnmanagedPool.Block block = new UnmanagedPool.Block
			{
				Key = key,
				Handle = Marshal.AllocHGlobal((int)size)
			};
			UnmanagedPool.Block current = this.head;
			// Keys fall from head on. A block whose key is above head's becomes the head. Otherwise
			// the block goes after head, behind the following blocks whose key is at least key.
			while (current != null && current.Next != null && current.Next.Key >= key)
			{
				current = current.Next;
			}
			// With keys 9, 5, 2, a key of 10 becomes the new head and a key of 5 goes in after the
			// existing 5.
			if (current == null || current.Key < key)
			{
				block.Next = current;
				this.head = block;
			}
			else
			{
				block.Next = current.Next;
				current.Next = block;
			}
			return block.Handle;
		}

		public void ReleaseAll()
		{
			UnmanagedPool.Block block = this.head;
			for (bool hasBlock = block != null; hasBlock; hasBlock = (block != null))
			{
				block = block.ReleaseHandle();
			}
			this.head = null;
		}

		~UnmanagedPool()
		{
			this.ReleaseAll();
		}

		private List<Variant[]> pages = new List<Variant[]>();

		private uint top;

		private UnmanagedPool.Block head;

		private class Block
		{
			public uint Key;

			public IntPtr Handle;

			public UnmanagedPool.Block Next;

			~Block()
			{
				if (this.Handle != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(this.Handle);
					this.Handle = IntPtr.Zero;
				}
			}

			/// <summary>
			/// Zeroing Handle after freeing keeps the finalizer from freeing it again; returning
			/// Next lets callers walk the list.
			/// </summary>
			public UnmanagedPool.Block ReleaseHandle()
			{
				if (this.Handle != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(this.Handle);
					this.Handle = IntPtr.Zero;
				}
				return this.Next;
			}
		}
	}
}
