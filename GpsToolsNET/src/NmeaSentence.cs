using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// NMEA Sentence
	/// </summary>
	public class NmeaSentence : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Wraps a handle created elsewhere, for example one from a Generic event. This wrapper
		/// then owns the handle and deletes it on disposal.
		/// </summary>
		internal NmeaSentence(int handle)
		{
			m_handle = handle;
			m_error = new Error( NmeaSentence_GetErrHandle( m_handle) );
		} // constructor
		/// <summary> Constructs an NmeaSentence. </summary>
		public NmeaSentence()
		{
			// Creates a new native sentence that belongs to this wrapper alone.
			m_handle = NmeaSentence_New();
			m_error = new Error( NmeaSentence_GetErrHandle( m_handle) );
		} // constructor

		#endregion Constructors

		#region Destructors

		/// <summary>
		/// Destructor
		/// </summary>
		~NmeaSentence()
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
		/// Runs at most once because of m_disposed. The native sentence is deleted on both paths.
		/// The managed reference is only dropped when called by the user.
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

				NmeaSentence_Delete( m_handle);
				m_handle = 0;
			} // if
			m_disposed = true;
		} // Dispose

		#endregion Destructors

		#region Public Methods/Properties

		/// <summary>
		/// NMEA fields in a NMEA sentence.
		/// </summary>
		/// <param name="Index"> The parameter Index </param>
		public string Fields( short Index)
		{
			m_check_disposed();
			// The native call returns the string through a pointer rather than a marshalled
			// string. v starts as a null pointer, and Tools.BstrToString converts it.
			IntPtr v = new IntPtr(0);
			NmeaSentence_Fields( m_handle, Index, ref v);
			// Conversion happens before the error check, so the returned pointer is handled even
			// when m_check_err then throws.
			string ret_v = Tools.BstrToString( v);
			m_check_err();
			return ret_v;
		} // Fields

		/// <summary>
		/// NMEA fields in a NMEA sentence.
		/// </summary>
		/// <param name="Index"> The parameter Index </param>
		/// <param name="Value"> The parameter Value </param>
		public void SetField( short Index, string Value)
		{
			m_check_disposed();
			NmeaSentence_SetField( m_handle, Index, Value);
			m_check_err();
		} // SetField

		/// <summary>
		/// Number of fields in the NMEA sentence.
		/// </summary>
		public short FieldCount
		{
			get {
				m_check_disposed();
				short v = NmeaSentence_GetFieldCount( m_handle);
				m_check_err();
				return v;
			} // get
		} // FieldCount

		/// <summary>
		/// Command part of the NMEA sentence.
		/// </summary>
		public string Command
		{
			get {
				m_check_disposed();
				IntPtr v = new IntPtr(0);
				NmeaSentence_GetCommand( m_handle, ref v);
				string ret_v = Tools.BstrToString( v);
				m_check_err();
				return ret_v;
			} // get
			set {
				m_check_disposed();
				NmeaSentence_SetCommand( m_handle, value);
				m_check_err();
			} // set
		} // Command

		/// <summary>
		/// Data part of the NMEA sentence.
		/// </summary>
		public string Sentence
		{
			get {
				m_check_disposed();
				IntPtr v = new IntPtr(0);
				NmeaSentence_GetSentence( m_handle, ref v);
				string ret_v = Tools.BstrToString( v);
				m_check_err();
				return ret_v;
			} // get
			set {
				m_check_disposed();
				NmeaSentence_SetSentence( m_handle, value);
				m_check_err();
			} // set
		} // Sentence

		/// <summary>
		/// NMEA sentence including data and checksum.
		/// </summary>
		public string FullCommand
		{
			get {
				m_check_disposed();
				IntPtr v = new IntPtr(0);
				NmeaSentence_GetFullCommand( m_handle, ref v);
				string ret_v = Tools.BstrToString( v);
				m_check_err();
				return ret_v;
			} // get
			set {
				m_check_disposed();
				NmeaSentence_SetFullCommand( m_handle, value);
				m_check_err();
			} // set
		} // FullCommand
		#endregion Public Methods/Properties

		#region Private Operations

		private void m_check_disposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException( "NmeaSentence");
			} // if
		} // m_check_disposed

		private void m_check_err()
		{
			// m_error is null after Dispose(true), but m_check_disposed always runs first in the
			// public members.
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

		[DllImport("GpsLibCE")]
		private extern static int NmeaSentence_New();

		/// <summary>
		/// Internal so NmeaParser can delete a sentence that no Generic handler takes.
		/// </summary>
		[DllImport("GpsLibCE")]
		internal extern static void NmeaSentence_Delete( int handle);

		[DllImport("GpsLibCE")]
		private extern static int NmeaSentence_GetErrHandle( int handle);

		[DllImport("GpsLibCE")]
		private extern static void NmeaSentence_Fields( int handle, short inx, ref IntPtr str);

		[DllImport("GpsLibCE")]
		private extern static short NmeaSentence_GetFieldCount( int handle);

		[DllImport("GpsLibCE")]
		private extern static void NmeaSentence_GetCommand( int handle, ref IntPtr str);

		[DllImport("GpsLibCE")]
		private extern static void NmeaSentence_GetSentence( int handle, ref IntPtr str);

		/// <summary>
		/// Strings going to the native side are marshalled as UTF-16. Strings coming back are read
		/// from a returned pointer instead.
		/// </summary>
		[DllImport("GpsLibCE", CharSet=CharSet.Unicode)]
		private extern static void NmeaSentence_SetField( int handle, short inx, string str);

		[DllImport("GpsLibCE", CharSet=CharSet.Unicode)]
		private extern static void NmeaSentence_SetCommand( int handle, string str);

		[DllImport("GpsLibCE", CharSet=CharSet.Unicode)]
		private extern static void NmeaSentence_SetSentence( int handle, string str);

		[DllImport("GpsLibCE", CharSet=CharSet.Unicode)]
		private extern static void NmeaSentence_SetFullCommand( int handle, string str);

		[DllImport("GpsLibCE")]
		private extern static void NmeaSentence_GetFullCommand( int handle, ref IntPtr str);

		#endregion External functions

	} // NmeaSentence
} // GpsToolsNET
