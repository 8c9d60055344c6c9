/*
 * Manager singleton that holds APK file names for post-build steps, plus three bool fields whose
 * EditorButton attributes name those steps.
 */
using UnityEngine;

using NorneFen;


namespace TORRILIO
{
	public class BuildManager : ManagerBase<BuildManager> 
	{
        public string testApkName;

		public string encryptedSource = "appsolid_unsigned_pack_TORRILIO_signed.apk";
		public string encryptedAligedUnsignedTarget = "TORRILIO_enc_unsigned.apk";
		public string encryptedTarget = "TORRILIO_enc.apk";

		[EditorButton("TestProcessPostBuild")]
		public bool testProcessPostBuild;

		[EditorButton("AlignApk")]
		public bool alignApk;

		[EditorButton("SignApk")]
		public bool signApk;

		}
}
