/*
 * Carries a remote file's name and its last modification time; a new instance starts with an empty
 * name and DateTime.MinValue.
 */
using System;
using Microsoft.VisualBasic;

namespace FunzioniComuni
{
	public class FtpFileClass
	{
		private string _FileName;
		private DateTime _LastUpdate;

		public FtpFileClass()
		{
			_FileName = string.Empty;
			_LastUpdate = DateTime.MinValue;
		}

		public string FileName
		{
			get
			{
				return _FileName;
			}
			set
			{
				_FileName = value;
			}
		}

		public DateTime LastUpdate
		{
			get
			{
				return _LastUpdate;
			}
			set
			{
				_LastUpdate = value;
			}
		}
	}
}
