using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Movement information
	/// </summary>
	public class Movement : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Takes ownership of a native Movement handle. The native object is deleted when this
		/// wrapper is disposed or finalized, so each handle must be wrapped only once.
		/// </summary>
		internal Movement(int handle)
		{
			m_handle = handle;
			// The error object is fetched once and consulted after every native call, because the
			// native functions report failure through it rather than through a return value.
			m_error = new Error( Movement_GetErrHandle( m_handle) );
		} // constructor

		#endregion Constructors

		#region Destructors

		/// <summary>
		/// Destructor
		/// </summary>
		~Movement()
		{
			Dispose(false);
		} // destructor

		/// <summary>
		/// Releases resources held by the class
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // Dispose

		/// <summary>
		/// Runs at most once because of m_disposed. The native object is deleted on both paths,
		/// since the finalizer cannot rely on anyone else freeing it. Managed references are only
		/// dropped when called by the user.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				// Parameter disposing determines the context of the disposal:
				//		false: we are definitely in the object finalizator
				//		true : we are within user actions
				// In order to have a single disposal in the code that is, however,
				// guarded by the m_disposed flag we put it into this base class which,
				// according to the disposing parameter will be beyond any doubt called
				// by the object destructor or, within user context

				if (disposing)
				{
					m_error = null;
				} // if

				Movement_Delete( m_handle);
				m_handle = 0;
			} // if
			m_disposed = true;
		} // Dispose

		#endregion Destructors

		#region Public Methods/Properties

		/// <summary>
		/// Speed (over the ground).
		/// </summary>
		/// <param name="frm">Speed unit</param>
		public double Speed(short frm)
		{
			m_check_disposed();
			double v = 0;
			// v stays 0 if the native side does not write it, so the result is only trusted after
			// m_check_err passes.
			Movement_GetSpeed( m_handle, frm, ref v);
			m_check_err();
			return v;
		} // Speed


		/// <summary>
		/// Heading (in degrees).
		/// </summary>
		public double Heading
		{
			get
			{
				m_check_disposed();
				double v = 0;
				Movement_GetHeading( m_handle, ref v);
				m_check_err();
				return v;
			} // get
		} // Heading

		/// <summary>
		/// Magnetic Variation (in degrees ).
		/// </summary>
		public double MagneticVariation
		{
			get
			{
				m_check_disposed();
				double v = 0;
				Movement_GetMagneticVariation( m_handle, ref v);
				m_check_err();
				return v;
			} // get
		} // MagneticVariation

		#endregion Public Methods/Properties

		#region Private Operations

		private void m_check_disposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException( "Movement");
			} // if
		} // m_check_disposed

		private void m_check_err()
		{
			// m_error is null after Dispose(true), but every public member calls m_check_disposed
			// first, so this is not reached then.
			m_error.m_check_err();
		} // m_check_err

		#endregion Private Operations

		#region Private variables

		/// <summary>
		/// Handle to the unmanaged object
		/// </summary>
		private int m_handle;
		/// <summary>
		/// Our error handle
		/// </summary>
		private Error m_error;

		/// <summary>
		/// Disposed flag
		/// </summary>
		private bool m_disposed = false;

		#endregion Private variables

		#region External functions

		/// <summary>
		/// Internal so NmeaParser can delete a movement handle that no OnMovement handler takes.
		/// </summary>
		[DllImport("GpsLibCE")]
		internal extern static void Movement_Delete(int handle);

		[DllImport("GpsLibCE")]
		private extern static int Movement_GetErrHandle(int handle); // ISpatialGpsMovement

		[DllImport("GpsLibCE")]
		private extern static void Movement_GetSpeed(int handle, short frm, ref double v); // ISpatialGpsMovement

		[DllImport("GpsLibCE")]
		private extern static void Movement_GetHeading(int handle, ref double v); // ISpatialGpsMovement

		[DllImport("GpsLibCE")]
		private extern static void Movement_GetMagneticVariation(int handle, ref double v); // ISpatialGpsMovement

		#endregion External functions

	} // Movement
} // GpsToolsNET
