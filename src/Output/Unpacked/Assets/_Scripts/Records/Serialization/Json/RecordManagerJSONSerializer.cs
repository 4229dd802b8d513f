/*
 * Converts a record manager into a SimpleJSON tree kept in Node. Write walks containers, then
 * records, then the table bucket named by sourceBucket, then each table, nesting JSON objects
 * keyed by container, record and table names. Each table becomes a JSON array of strings, one per
 * stored value. Each string is the value's DataType name, a colon and the value in
 * invariant-culture text, with vectors, quaternions, colours and matrices flattened to
 * comma-separated components. Node holds whichever tree the last call to Write or SetNode
 * produced.
 */
namespace Melbetix.SuperLucky.Records.Serialization.Json
{
	using Melbetix.SuperLucky.Storage;
	using System.Text;
	using SimpleJSON;
	using System;
	using UnityEngine;

	/// <summary>
	/// Provides the ability to make a snapshot of a record manager and convert it back 
	/// into memory using a JSON object format.
	/// </summary>
	public class RecordManagerJsonSerializer : IRecordManagerSerializer
	{
		/// <summary>
		/// Creates a default serializer, prepared to move a record manager object into a JSON format.
		/// </summary>
		public RecordManagerJsonSerializer()
		{
		}
		
		/// <summary>
		/// Gets the node that contains the records information serialized into a JSON format.
		/// </summary>
		/// <value>The node holding the records information.</value>
		public SimpleJSON.JSONNode Node
		{
			get;
			private set;
		}
		
		/// <inheritdoc />
		public void SetNode (SimpleJSON.JSONNode node)
		{
			// Replaces the tree outright; a later Write will in turn overwrite this node.
			this.Node = node;
		}
		
		private string WriteBool (bool value)
		{
			return value ? "true" : "false";
		}
		
		private string WriteArray (params object[] array)
		{
			StringBuilder builder = new StringBuilder();
			
			// Components are joined with commas and no trailing separator, so three values give
			// "a,b,c" and an empty array gives an empty string.
			for (int idx = 0; idx < array.Length; ++idx)
			{
				// Invariant culture keeps the decimal point a dot, so 2.5f is written as 2.5
				// whatever the device locale is.
				builder.Append (Convert.ToString (array[idx], System.Globalization.CultureInfo.InvariantCulture));
				
				if (idx < (array.Length - 1))
				{
					builder.Append (","); // Write seperator
				}
			}
			
			return builder.ToString();
		}
		
		private string WriteVector2 (UnityEngine.Vector2 v)
		{
			return this.WriteArray (new object[] { v.x, v.y });
		}
		
		private string WriteVector3 (UnityEngine.Vector3 v)
		{
			return this.WriteArray (new object[] { v.x, v.y, v.z });
		}
		
		private string WriteVector4 (UnityEngine.Vector4 v)
		{
			return this.WriteArray (new object[] { v.x, v.y, v.z, v.w });
		}
		
		private string WriteQuaternion (UnityEngine.Quaternion v)
		{
			return this.WriteArray (new object[] { v.x, v.y, v.z, v.w });
		}
		
		private string WriteMatrix4x4 (UnityEngine.Matrix4x4 m)
		{
			StringBuilder builder = new StringBuilder();
			
			// Reads all 16 elements through the matrix's single-index indexer, so the text follows
			// that indexer's element order, with 15 commas between the values.
			for (int idx = 0; idx < 16; ++idx)
			{
				builder.Append (m[idx].ToString (System.Globalization.CultureInfo.InvariantCulture));
				
				if (idx < 15)
				{
					builder.Append (","); // Write seperator
				}
			}
			
			return builder.ToString();
		}
		
		private string WriteColor (UnityEngine.Color color)
		{
			return this.WriteArray (new object[] { color.r, color.g, color.b, color.a });
		}
		
		private string WriteColor32 (UnityEngine.Color32 color)
		{
			// Color32 channels are bytes, so they come out as whole numbers from 0 to 255, unlike
			// the floating-point channels written by WriteColor.
			return this.WriteArray (new object[] { color.r, color.g, color.b, color.a });
		}
		
		private string WriteObject (object value)
		{
			DataType type = DataTypes.GetFromObject (value);
			
			// Check for unsupported types
			if (value != null && type == DataType.INVALIDTYPE)
			{
				throw new System.NotImplementedException (string.Format ("Type {0} is not supported as a primitive data type.", value.GetType()));
			}
			
			// The enum name prefixes every value to mark its type, so a Vector3 of (1, 2.5, 0)
			// becomes Vector3:1,2.5,0 and the int 7 becomes Int:7.
			string header = type.ToString() + ":";
			
			switch (type)
			{
				case DataType.Bool:
				{
					return (header + this.WriteBool ((bool) value));
				}
				
				case DataType.Byte:
				case DataType.Char:
				case DataType.Short:
				case DataType.UShort:
				case DataType.Int:
				case DataType.UInt:
				case DataType.Long:
				case DataType.ULong:
				case DataType.Float:
				case DataType.Double:
				case DataType.String:
				{
					// Scalars and strings share one path through Convert.ToString with invariant
					// culture, so a string appears unchanged after the header.
					return (header + Convert.ToString (value, System.Globalization.CultureInfo.InvariantCulture));
				}
				
				case DataType.Vector2:
				{
					return (header + this.WriteVector2 ((UnityEngine.Vector2) value));
				}
				
				case DataType.Vector3:
				{
					return (header + this.WriteVector3 ((UnityEngine.Vector3) value));
				}
				
				case DataType.Vector4:
				{
					return (header + this.WriteVector4 ((UnityEngine.Vector4) value));
				}
				
				case DataType.Quaternion:
				{
					return (header + this.WriteQuaternion ((UnityEngine.Quaternion) value));
				}
				
				case DataType.Color:
				{
					return (header + this.WriteColor ((UnityEngine.Color) value));
				}
				
				case DataType.Color32:
				{
					return (header + this.WriteColor32 ((UnityEngine.Color32) value));
				}
				
				case DataType.Matrix4x4:
				{
					return (header + this.WriteMatrix4x4 ((UnityEngine.Matrix4x4) value));
				}
			}
			
			throw new System.NotImplementedException (string.Format ("DataType {0} is not supported by writer in RecordManagerJSONSerializer.", value.GetType()));
		}
		
		private SimpleJSON.JSONNode WriteTable (ObjectTable table)
		{
			JSONArray arrayNode = new JSONArray();
			ObjectTable.AccessStream stream = table.OpenForReading();
			
			// The stream is drained until it reports no room left, so the array order matches the
			// table's read order.
			while (stream.HasRoom)
			{
				arrayNode.Add (this.WriteObject (stream.ReadOne()));
			}
			
			return arrayNode;
		}
		
		private SimpleJSON.JSONNode WriteTableBucket (TableBucket bucket)
		{
			JSONClass classNode = new JSONClass();
			
			// Write each table
			foreach (System.Collections.Generic.KeyValuePair<string, ObjectTable> tableInfo in bucket.EachTable)
			{
				// Tables are keyed by their name within the bucket, and each key holds the array
				// built by WriteTable.
				classNode[tableInfo.Key] = WriteTable (tableInfo.Value);
			}
			
			return classNode;
		}
		
		private SimpleJSON.JSONNode WriteRecordContainer (RecordContainer container, string sourceBucket)
		{
			JSONClass classNode = new JSONClass();
			
			// Write each record
			foreach (System.Collections.Generic.KeyValuePair<string, Record> recordInfo in container.EachRecord)
			{
				// Write the table bucket information if it is the one to convert
				Record record = recordInfo.Value;
				TableBucket tableBucket = record.GetBucket (sourceBucket);
				
				// Ignore writing this information if it doesn't exist
				if ((tableBucket == null) || (tableBucket.TableCount == 0))
				{
					continue;
				}
				
				classNode[recordInfo.Key] = this.WriteTableBucket (tableBucket);
			}
			
			return classNode;
		}
		
		private SimpleJSON.JSONNode WriteRecordManager (RecordManager manager, string sourceBucket)
		{
			JSONClass classNode = new JSONClass();
			
			// Write each container
			foreach (System.Collections.Generic.KeyValuePair<string, RecordContainer> containerInfo in manager.EachContainer)
			{
				// Containers are written even when every record is skipped, which gives an empty
				// object under that container's name.
				classNode[containerInfo.Key] = this.WriteRecordContainer (containerInfo.Value, sourceBucket);
			}
			
			return classNode;
		}
		
		/// <inheritdoc />
		public void Read (RecordManager toRead, string destinationBucket, System.Action<Melbetix.SuperLucky.Storage.StreamError> onComplete)
		{
			if (onComplete != null)
			{
				onComplete (StreamError.GenericError);
			}
		}
		
		/// <inheritdoc />
		public void Write (RecordManager toWrite, string sourceBucket)
		{
			// The whole tree is rebuilt on each call and replaces Node; nothing from an earlier
			// Write or SetNode is merged into it.
			this.Node = this.WriteRecordManager (toWrite, sourceBucket);
		}
	}
}
