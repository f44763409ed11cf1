/*
 * Wraps a native substring-search object behind a managed handle: Add registers strings with
 * numeric labels, and Find or FindOrdered run a query and copy the matching labels back. Each
 * query is a native search, then a count, then a copy, so results live in the native object
 * between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace cysario.unity
{
	public class SubStringSearch : IDisposable
	{
		/// <summary>
		/// Native object handle; IntPtr.Zero marks the wrapper as disposed, which ThrowIfDisposed
		/// checks.
		/// </summary>
		private IntPtr _search;

		[DllImport(_dllName, EntryPoint = "create_substring_search", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr create();
		[DllImport(_dllName, EntryPoint = "delete_substring_search")]
		private static extern void delete(IntPtr ptr);
		[DllImport(_dllName)]
		private static extern void add(IntPtr ptr, string str, uint label);
		[DllImport(_dllName)]
		private static extern void find(IntPtr ptr, string str);
		[DllImport(_dllName)]
		private static extern void find_ordered(IntPtr ptr, string str, float length_weight, float first_pos_weight, float label_weight);
		[DllImport(_dllName)]
		private static extern UInt32 occurrence_count(IntPtr ptr);
		[DllImport(_dllName)]
		private static extern UInt32 occurrence_labels(IntPtr ptr, IntPtr labels);

		public SubStringSearch()
		{
			_search = create();
		}

		public void Dispose()
		{
			if (_search == IntPtr.Zero)
				return;
			delete(_search);
			// Zeroing the handle makes a second Dispose a no-op instead of deleting twice.
			_search = IntPtr.Zero;
		}

		private void ThrowIfDisposed()
		{
			if (_search == IntPtr.Zero)
				throw new ObjectDisposedException(GetType().FullName);
		}

		public void Add(string str, uint label)
		{
			ThrowIfDisposed();
			add(_search, str, label);
		}

		public uint[] Find(string str)
		{
			ThrowIfDisposed();
			find(_search, str);
			// Sized from the count left by the preceding find; a count of zero yields an empty
			// array.
			uint[] labels = new uint[occurrence_count(_search)];
			// Pinning stops the garbage collector moving the array while native code writes labels
			// into it.
			GCHandle pinnedLabelsArray = GCHandle.Alloc(labels, GCHandleType.Pinned);
			occurrence_labels(_search, pinnedLabelsArray.AddrOfPinnedObject());
			pinnedLabelsArray.Free();
			return labels;
		}

		public uint[] FindOrdered(string str, float lengthWeight, float firstPosWeight, float labelWeight)
		{
			ThrowIfDisposed();
			// Same count-and-copy sequence as Find; only the search call and its three weights
			// differ.
			find_ordered(_search, str, lengthWeight, firstPosWeight, labelWeight);
			uint[] labels = new uint[occurrence_count(_search)];
			GCHandle pinnedLabelsArray = GCHandle.Alloc(labels, GCHandleType.Pinned);
			occurrence_labels(_search, pinnedLabelsArray.AddrOfPinnedObject());
			pinnedLabelsArray.Free();
			return labels;
		}

		private const string _dllName = "substring_search";
	}
}
