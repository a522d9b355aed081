/*
 * Disposable document source with a count and enumeration from a start position.
 */
using System;
using System.Collections.Generic;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public interface IVDNotesDocEnumerable : IDisposable
	{
		int Count { get; }
		IEnumerator<VDNotesDocument> GetDocEnumerator(int a_startPos);
	}
}
