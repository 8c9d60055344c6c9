/*
 * Assigns lightmapped materials to every MeshRenderer in the prefab hierarchy. Import runs the
 * texture build, the material build and then the material setup in that order; the setup step
 * reads mTextureList and both reads and adds to mMaterialDict. For each mesh, setup finds a
 * lightmap texture by name prefix and gives each material slot a copy of its source material,
 * using the configured shader and that texture.
 */
using UnityEngine;
using NorneFen;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

namespace TORRILIO
{
	public class SceneResourceImporter : MonoBehaviour
	{
		public Transform fbx;
		public Transform prefab;
		public Object textureFolder;
		public Object materialFolder;
		public Object prefabFolder;
		public bool overwriteMaterial = false;
		/// <summary>
		/// A texture counts as a lightmap when its name contains any of these keys, ignoring case.
		/// </summary>
		public string[] lightmapKey = new string[]{ "LightingMap" };

		public string lightmapShader = "Legacy Shaders/Lightmapped/Diffuse";

		[EditorButton("BuildTextures")]
		public bool buildTextures = false;
		[EditorButton("BuildMaterials")]
		public bool buildMaterials = false;
		[EditorButton("SetupMaterials")]
		public bool setupMaterials = false;
		[EditorButton("Import")]
		public bool import = false;

		protected List<Texture> mTextureList = new List<Texture>();
		protected Dictionary<string, Material> mMaterialDict = new Dictionary<string, Material>();

		/// <summary>
		/// Substring match, so "Rock_lightingmap" matches the key "LightingMap"; an empty key array
		/// gives false.
		/// </summary>
		public bool IsLightmap( string name)
		{
			foreach( string key in lightmapKey)
			{
				if( name.IndexOf( key, StringComparison.CurrentCultureIgnoreCase) >= 0)
					return true;
			}
			return false;
		}

		public void Import()
		{
			BuildTextures();
			BuildMaterials();
			SetupMaterials();
		}

		public void BuildTextures()
		{
			BuildObjects<Texture>( textureFolder, mTextureList, null, SetupTexture);
		}

		void SetupTexture( Texture texture, string filePath)
		{
		}

		public void BuildMaterials()
		{
			BuildObjects<Material>( materialFolder, null, mMaterialDict, null);
		}

		public void SetupMaterials()
		{
			if( prefab)
			{
				_SetupMaterials( prefab);
			}
		}

		public void BuildObjects<T>( Object folder, IList<T> list, IDictionary<string,T> dict, Action<T, string> onFound) where T : Object
		{
		}

		/// <summary>
		/// Case-insensitive prefix match that returns a new list, empty when nothing matches.
		/// </summary>
		public List<T> FindObject<T>( List<T> list, string name) where T : Object
		{
			List<T> matchList = new List<T>();
			foreach( T obj in list)
			{
				if( obj.name.StartsWith( name, StringComparison.CurrentCultureIgnoreCase) == false)
					continue;

				matchList.Add( obj);
			}
			return matchList;
		}

		public void _SetupMaterials( Transform tr)
		{
			MeshRenderer mesh = tr.GetComponent<MeshRenderer>();
			if( mesh)
				_SetupMaterials( mesh);

			foreach( Transform child in tr)
			{
				_SetupMaterials( child);
			}
		}


		/// <summary>
		/// The mesh name is shortened one character at a time until a prefix matches a lightmap
		/// texture, so "Wall01" tries "Wall01", then "Wall0", then "Wall". If the name runs out
		/// with no match, it throws.
		/// </summary>
		public void _SetupMaterials( MeshRenderer mesh)
		{
			string name = mesh.name;

			// find lightenmap texture
			Texture texture = null;
			while( name.Length > 0)
			{
				List<Texture> textures = FindObject( mTextureList, name);
				// Only a warning: the first lightmap among the matches, in list order, is still
				// used.
				if( textures.Count > 1)
				{
					string txList = "SceneImporter._SetupMaterials(" + mesh.name + ") warning : more than one texture is found for proper name '";
					foreach( Texture tx in textures)
						txList += tx.name + "'";
					txList += " !!!";

					NorneFen.LogMon.LogWarning( txList, mesh);
				}

				foreach( Texture tx in textures)
				{
					if( IsLightmap( tx.name) == false)
						continue;

					texture = tx;
					break;
				}

				if( texture)
					break;

				name = name.Substring( 0, name.Length-1);
			}

			if( texture == null)
				throw new Exception( "SceneImporter.SetupMaterials() exception : can't find proper texture of mesh '" + mesh.name + "' !!!");



			Material[] sources = mesh.sharedMaterials;
			Material[] materials = new Material[ sources.Length ];
			for( int i=0; i<materials.Length; i++)
			{
				// Each material is keyed by mesh name and slot index, as in "Wall01_LT_0", so
				// meshes with the same name share materials.
				string name2 = mesh.name + "_LT_" + i.ToString();

				// create proper material of texture otherwise
				Material material;
				if( mMaterialDict.TryGetValue( name2, out material) == false)
				{
					material = new Material( sources[i] );
					material.name = name2;

					mMaterialDict.Add( name2, material);
				}
				else if( overwriteMaterial == false)
				{
					materials[i] = material;
					continue;
				}

				material.shader = Shader.Find( lightmapShader);
				material.SetTexture( "_LightMap", texture);
				materials[i] = material;
			}

			// Replaces every slot at once, since the new array has the same length as
			// sharedMaterials.
			mesh.materials = materials;
		}
	}

}
