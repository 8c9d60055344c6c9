// Stand-in for Unity's UnityEngine.WWWForm: the fields and files of a form that a WWW posts. Text
// fields alone are sent as application/x-www-form-urlencoded; once a file is added the whole form
// is sent as multipart/form-data. headers holds the Content-Type that goes with data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		// One entry a field, in the order added; fileName is null for a text field.
		readonly List<string> mNames = new List<string>();
		readonly List<byte[]> mValues = new List<byte[]>();
		readonly List<string> mFileNames = new List<string>();
		readonly List<string> mContentTypes = new List<string>();
		readonly string mBoundary = "----WWWFormBoundary" + Guid.NewGuid().ToString("N");
		bool mHasFiles;

		public void AddField(string fieldName, string value)
		{
			Add(fieldName, Encoding.UTF8.GetBytes(value ?? string.Empty), null, "text/plain; charset=utf-8");
		}

		/// <summary>
		/// Adds a file to upload, named after its field ("field.dat"), as application/octet-stream.
		/// </summary>
		public void AddBinaryData(string fieldName, byte[] contents)
		{
			Add(fieldName, contents ?? new byte[0], fieldName + ".dat", "application/octet-stream");
			mHasFiles = true;
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				result["Content-Type"] = mHasFiles
					? "multipart/form-data; boundary=" + mBoundary
					: "application/x-www-form-urlencoded";
				return result;
			}
		}

		/// <summary>
		/// The body of the post, built anew from the fields on each read.
		/// </summary>
		public byte[] data
		{
			get { return mHasFiles ? BuildMultipart() : BuildUrlEncoded(); }
		}

		void Add(string fieldName, byte[] value, string fileName, string contentType)
		{
			mNames.Add(fieldName ?? string.Empty);
			mValues.Add(value);
			mFileNames.Add(fileName);
			mContentTypes.Add(contentType);
		}

		// name=value&name=value, each side URL-encoded, spaces as '+'.
		byte[] BuildUrlEncoded()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < mNames.Count; i++)
			{
				if (i > 0)
				{
					sb.Append('&');
				}
				sb.Append(WebUtility.UrlEncode(mNames[i])).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(mValues[i])));
			}
			return Encoding.ASCII.GetBytes(sb.ToString());
		}

		// Each field as a part between boundary lines, with its name, file name and content type.
		byte[] BuildMultipart()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				for (int i = 0; i < mNames.Count; i++)
				{
					StringBuilder head = new StringBuilder();
					head.Append("--").Append(mBoundary).Append("\r\n");
					head.Append("Content-Disposition: form-data; name=\"").Append(mNames[i]).Append('"');
					if (mFileNames[i] != null)
					{
						head.Append("; filename=\"").Append(mFileNames[i]).Append('"');
					}
					head.Append("\r\n");
					head.Append("Content-Type: ").Append(mContentTypes[i]).Append("\r\n\r\n");
					WriteText(stream, head.ToString());
					stream.Write(mValues[i], 0, mValues[i].Length);
					WriteText(stream, "\r\n");
				}
				WriteText(stream, "--" + mBoundary + "--\r\n");
				return stream.ToArray();
			}
		}

		static void WriteText(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
