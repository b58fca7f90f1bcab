/*
 * Holds one key's edited setting: whether it is custom, its key id, its function id and a byte
 * payload. It is marked Serializable for persistence.
 */
using System;

namespace BelteTor
{
	/// <summary>
	/// Key 編輯儲存資料結構(包含DB對應關係)
	/// </summary>
	[Serializable]
	public class KeyButtonUnit
	{
		bool _isCustom;
		byte _keyId;
		byte _functionId;
		byte[] _data;

		public KeyButtonUnit()
		{
			IsCustom = false;
			KeyId = 0;
			FunctionId = 0;
			// Defaults to five zero bytes, and the setter accepts any array.
			Data = new byte[5];
		}

		public bool IsCustom
		{
			set { _isCustom = value; }
			get { return _isCustom; }
		}

		public byte KeyId
		{
			set { _keyId = value; }
			get { return _keyId; }
		}

		public byte FunctionId
		{
			set { _functionId = value; }
			get { return _functionId; }
		}

		public byte[] Data
		{
			set { _data = value; }
			get { return _data; }
		}
	}
}
