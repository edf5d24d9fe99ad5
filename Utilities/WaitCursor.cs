using System;
using System.Windows.Forms;

namespace Utilities
{
	/// <summary>
	/// Shows the wait cursor until Dispose, then restores the cursor that was there before.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private Cursor m_previous;

		public WaitCursor()
		{
			m_previous = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = m_previous;
		}
	}
}
