using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;


namespace Melbetix.Unity.Persist
{
/// <summary>
/// <para> this makes reading/writing objects easier. </para>
/// <para> basically we'll pass in [Object, Object] to Read next, and Object [object, object] to ReadNext. easy right?</para>
/// </summary>
public class Stream
{
	#region members

	bool _writing = false;
	List<object> _writeData = null;

	object[] _readData = null;
	int _currentItem = 0;

	#endregion

	#region constructors

	/// <summary>
	/// Null data makes a write buffer; non-null data is read from. Reading needs a non-null array.
	/// </summary>
	public Stream(bool write, object[] data)
	{
		_writing = write;

		if (data == null)
			_writeData = new List<object>(10);
		else
			_readData = data;
	}

	#endregion

	#region properties

	/// <summary>
	/// Always 0 for a write stream; Count reports the items written.
	/// </summary>
	public int Length { get { return _readData != null ? _readData.Length : 0; } }
	public bool isWriting { get { return _writing; } }
	public bool isReading { get { return !_writing; } }
	public int Count { get { return this.isWriting ? _writeData.Count : _readData.Length; } }

	#endregion

	#region methods

	public void Reset()
	{
		_currentItem = 0;
	}

	/// <summary>
	/// Returns null in write mode instead of throwing, unlike WriteNext. Reading past the end
	/// throws IndexOutOfRangeException.
	/// </summary>
	public object ReadNext()
	{
		// fail
		if (_writing)
		{
			return null;
		}

		var obj = _readData[_currentItem];
		_currentItem++;
		return obj;
	}

	public object PeekNext()
	{
		// fail
		if (_writing)
		{
			return null;
		}

		return _readData[_currentItem];
	}

	public void WriteNext(object obj)
	{
		// fail
		if (!_writing)
		{
            throw new Exception("Stream is not in write mode");
		}

		_writeData.Add(obj);
	}

	public object[] ToArray()
	{
		// In read mode this is the array passed in, not a copy.
		return _writing ? _writeData.ToArray() : _readData;
	}

	#endregion
}
}
