/*
 * Converts a Unity material to and from a binary package made of a six-byte tag, a length-prefixed
 * UTF-16 JSON header, and named chunks of texture bytes. The public constructor reads shader
 * properties into the header and records each channel's texture in two dictionaries, so a texture
 * shared by several channels is stored once under the first channel's name. Serialize runs a
 * blocking coroutine that can pack the metallic, glossiness and occlusion maps into one merged
 * texture before writing the header and chunks. Deserialize runs the reverse coroutine, which
 * builds a new Material from the header, loads each channel's chunk, and then fills channels that
 * point at another channel's texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dorlenia.ExtendColors;
using Dorlenia.ExtendMaterials;
using UnityEngine;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// Holds one material together with the header that describes it, and is the shared state that
    /// both nested coroutines read and write.
    /// </summary>
    public class DorleniaMaterialFormat
    {
        public static readonly string extension = ".vecmat";
        /// <summary>
        /// Goes between category and cleaned display name, e.g. category "Wood" and display name
        /// "Dark Oak" give "Wood)-(Dark-Oak" when GetValidFileName leaves the name unchanged.
        /// </summary>
        public static readonly string categorySeparator = ")-(";
        /// <summary>
        /// Written first by SerializeCoroutine and compared byte for byte by DeserializeCoroutine,
        /// which fails with "invalid format" on any mismatch.
        /// </summary>
        public static readonly byte[] FORMAT_TAG = new byte[] { 86, 101, 99, 77, 97, 116 };

        public static string PrepareMaterialName(string category, string displayName)
        {
            return category + categorySeparator + IOUtility.GetValidFileName(displayName, '_').Replace(' ', '-');
        }

        /// <summary>
        /// Maps a channel name to the shader texture property it binds to; glossiness and roughness
        /// share _GlossMap, and channels absent here, such as fresnel, have no texture slot.
        /// </summary>
        static readonly Dictionary<string, string> SHADER_TEXTURE_NAME = new()
        {
            { "albedo", "_MainTex" },
            { "normal", "_BumpMap" },
            { "metallic", "_MetallicMap" },
            { "glossiness", "_GlossMap" },
            { "roughness", "_GlossMap" },
            { "occlusion", "_OcclusionMap" },
            { "blend", "_ColorBlendMask" },
            { "opacity", "_OpacityMask" },
            { "clearcoat", "_CoatBumpMap" },
            { "flakes", "_FlakesNormalMap" }
        };

        public Material material { get; private set; }
        public DorleniaMaterialHeader header { get; private set; }
        /// <summary>
        /// Two-way maps between a channel label and its texture; the first channel registered with
        /// a texture owns it, and Add throws if a second channel with the same name brings a
        /// different texture.
        /// </summary>
        readonly Dictionary<string, Texture2D> textureFromLabel = new ();
		readonly Dictionary<Texture2D, string> labelFromTexture = new ();

        /// <summary>
        /// Used only by FromData and DeserializeCoroutine, which fill header and material
        /// themselves.
        /// </summary>
        private DorleniaMaterialFormat() {}

		public DorleniaMaterialFormat(Material mat, string displayName = "", string category = "")
        {
            material = mat;
            PopulateHeaderFromMaterial(displayName, category);
        }

        /// <summary>
        /// Decodes synchronously; if decoding fails, material stays null because the coroutine
        /// assigns it only after every step has succeeded.
        /// </summary>
        static public DorleniaMaterialFormat FromData(byte[] binaryData)
        {
            var result = new DorleniaMaterialFormat();

            result.Deserialize(binaryData);

            return result;
		}

        static string GetShaderTextureParameter(string channelName)
		{
			// TryGetValue overwrites this with null when the channel is unknown, so callers get
			// null, not "", for channels such as fresnel.
			string result = "";
			SHADER_TEXTURE_NAME.TryGetValue(channelName, out result);
			return result;
		}

		/// <summary>
		/// Channels without a texture are ignored; a texture already owned by another channel only
		/// redirects this channel's textureName to the owner's label, so the pixels are stored
		/// once.
		/// </summary>
		void AddTextureToDictionary(MaterialTextureChannelData channelData)
		{
			if (channelData.texture == null)
			{
				return;
			}

			string retrievedLabel = null;
			if (labelFromTexture.TryGetValue(channelData.texture, out retrievedLabel))
			{
				channelData.textureName = retrievedLabel;
				return;
			}

			textureFromLabel.Add(channelData.channelName, channelData.texture);
			labelFromTexture.Add(channelData.texture, channelData.channelName);
		}

		public Texture2D GetTextureFromDictionary(string label)
		{
			Texture2D result = null;
			textureFromLabel.TryGetValue(label, out result);
			return result;
		}

		/// <summary>
		/// Channel order matters, since AddTextureToDictionary gives a shared texture to the
		/// earliest channel, e.g. albedo before metallic.
		/// </summary>
		void PopulateHeaderFromMaterial(string displayName = "", string category = "")
        {
            header = new DorleniaMaterialHeader();
            // A null material leaves an empty header after logging, with no channels and no
            // registered textures.
            if (material == null)
            {
                Debug.LogError("null material");
                return;
            }

            header.keyName = material.name;
            header.displayName = string.IsNullOrEmpty(displayName)? material.name: displayName;
            header.category = category;

            header.shader = DorleniaMaterialHeader.ShaderTypeFromName(material.shader.name);
            
            var albedo = material.GetColor("_Color");
            // Albedo is always recorded, carrying the base color as hex with alpha and the HDR
            // intensity.
            header.channels.Add(new MaterialTextureChannelData("albedo", material.SafeGetTexture("_MainTex") as Texture2D, false, 0, 1, albedo.ToHexString(true, true), material.SafeGetFloat("_HdrIntensity")));

            // Normal and occlusion are kept only when they have a texture, while metallic and
            // glossiness are always added so their scalar strengths survive even without a map.
            var normalChannel = new MaterialTextureChannelData("normal", material.SafeGetTexture("_BumpMap") as Texture2D, true, 0, material.SafeGetFloat("_BumpScale"), "#FFFFFFFF");
            if (normalChannel.HasTexture)
            {
                header.channels.Add(normalChannel);
			}

            header.channels.Add(new MaterialTextureChannelData("metallic", material.SafeGetTexture("_MetallicMap") as Texture2D, true, material.SafeGetFloat("_MetallicMinBlend"), material.SafeGetFloat("_Metallic"), "#FFFFFFFF"));
            header.channels.Add(new MaterialTextureChannelData("glossiness", material.SafeGetTexture("_GlossMap") as Texture2D, true, material.SafeGetFloat("_GlossinessMinBlend"), material.SafeGetFloat("_Glossiness"), "#FFFFFFFF"));

            var occlusionChannel = new MaterialTextureChannelData("occlusion", material.SafeGetTexture("_OcclusionMap") as Texture2D, true, material.SafeGetFloat("_OcclusionMinBlend"), material.SafeGetFloat("_OcclusionMaxBlend"), "#FFFFFFFF");
            if (occlusionChannel.HasTexture)
            {
                header.channels.Add(occlusionChannel);
			}

            // Fresnel has no texture; it is recorded for MasterGlass only when _FresnelEnable is
            // approximately 1.
            if (header.shader == DorleniaMaterialHeader.ShaderTypes.MasterGlass && Mathf.Approximately(material.SafeGetFloat("_FresnelEnable"), 1.0f)) 
            {
                header.channels.Add(new MaterialTextureChannelData("fresnel", null, false, material.SafeGetFloat("_FresnelPower"), material.SafeGetFloat("_FresnelOpacity"), material.GetColor("_FresnelColor").ToHexString(true, true)));
            }

            // ClearCoat always adds clearcoat and flakes channels, whose extra trailing values
            // carry tiling, speed and view distances.
            if (header.shader == DorleniaMaterialHeader.ShaderTypes.ClearCoat)
            {
                if (Mathf.Approximately(material.SafeGetFloat("_FresnelEnable"), 1.0f)) 
                {
                    header.channels.Add(new MaterialTextureChannelData("fresnel", null, false, material.SafeGetFloat("_FresnelPower"), 1, material.GetColor("_FresnelColor").ToHexString(true, true), 0, material.SafeGetFloat("_FresnelBlend")));
                }

                header.channels.Add(new MaterialTextureChannelData("clearcoat", material.SafeGetTexture("_CoatBumpMap") as Texture2D, true, material.SafeGetFloat("_CoatGlossiness"), material.SafeGetFloat("_CoatBumpScale"), material.GetColor("_CoatSpecular").ToHexString(true, true), 0, material.SafeGetFloat("_CoatTilingX"), material.SafeGetFloat("_CoatTilingY")));
                header.channels.Add(new MaterialTextureChannelData("flakes", material.SafeGetTexture("_FlakesNormalMap") as Texture2D, true, material.SafeGetFloat("_FlakesDensity"), material.SafeGetFloat("_FlakesNormalStrength"), "#FFFFFFFF", 0, material.SafeGetFloat("_FlakesSpeed"), material.SafeGetFloat("_FlakesMinViewDist"), material.SafeGetFloat("_FlakesMaxViewDist")));
            }

            // UV rotation, tiling and offset are kept on the header rather than on a channel and
            // are applied again after deserialization.
            header.uvRotation = material.SafeGetFloat("_UVrotation");
            header.tiling = material.mainTextureScale;
            header.offset = material.mainTextureOffset;

            // The blend mask needs both the shader property and a texture, whereas opacity is
            // added whenever the property exists so that _Cutoff is kept even without a mask.
            if (material.HasProperty("_ColorBlendMask"))
            {
                var secondaryColor = material.GetColor("_SecondaryColor");
                var maskChannel = new MaterialTextureChannelData("blend", material.SafeGetTexture("_ColorBlendMask") as Texture2D, true, material.SafeGetFloat("_BlendMaskMinBlend"), material.SafeGetFloat("_BlendMaskScale"), secondaryColor.ToHexString(true, true), material.SafeGetFloat("_SecondaryHdrIntensity"));
                if (maskChannel.HasTexture)
                {
    				header.channels.Add(maskChannel);
                }
            }

            if (material.HasProperty("_OpacityMask"))
            {
                var maskChannel = new MaterialTextureChannelData("opacity", material.SafeGetTexture("_OpacityMask") as Texture2D, true, material.SafeGetFloat("_Cutoff"), 1, "#FFFFFFFF");
                header.channels.Add(maskChannel);
            }

            if (material.HasProperty("_InvertOpacity"))
            {
                header.invertOpacity = material.GetInt("_InvertOpacity");
            }

            // Registration runs only after every channel is in the list, so ownership of shared
            // textures follows the order above.
            foreach (var channel in header.channels)
            {
                AddTextureToDictionary(channel);
            }		
		}

        /// <summary>
        /// Runs the serializer to completion on the calling thread and returns its buffer.
        /// </summary>
        public byte[] Serialize()
        {
            var serializer = new SerializeCoroutine(this);
            ((CoroutineInterface)serializer).RunBlocking();
            return serializer.GetContent();
        }

        public void Deserialize(byte[] binaryData)
        {
            new DeserializeCoroutine(binaryData, this).RunBlocking();
        }

        /// <summary>
        /// Destroys only textures owned by a channel (textureName equal to channelName), so a
        /// shared texture is destroyed once through its owner; channels with no shader slot are
        /// skipped, and textures are read back from the material, not from the channels.
        /// </summary>
        public void DestroyMaterial()
        {
            foreach (var channel in header.channels)
            {
                if (channel.textureName != channel.channelName)
                {
                    continue;
                }

                string textureParameter = GetShaderTextureParameter(channel.channelName);
                if (string.IsNullOrEmpty(textureParameter))
                {
                    continue;
                }

                var texture = material.SafeGetTexture(textureParameter);
                if (texture != null)
                {
                    UnityEngine.Object.Destroy(texture);
                }
            }

            UnityEngine.Object.Destroy(material);
            material = null;
        }

        /// <summary>
        /// Writes the package; result is filled only at the end of MainCoroutine and can be
        /// released through FreeContent or FreeMemory.
        /// </summary>
        public class SerializeCoroutine : BaseCoroutine, CoroutineProvider<byte[]>
        {
            byte[] result;
			DorleniaMaterialFormat matData;

            public byte[] GetContent()
            {
                return result;
            }

            public void FreeContent()
            {
                result = null;
            }

            public override void FreeMemory()
            {
                base.FreeMemory();
                FreeContent();
			}

            public SerializeCoroutine(DorleniaMaterialFormat matData)
            {
                this.matData = matData;
            }

			/// <summary>
			/// Yields between heavy steps (merging, PNG encoding, per-channel pixel reads) so
			/// callers that step the coroutine spread the work over frames.
			/// </summary>
			public override IEnumerator MainCoroutine()
            {
				if (verbose)
				{
					Debug.Log("<color=orange>SerializeCoroutine</color> " + matData.header.keyName);
				}

				Dictionary<string, byte[]> chunks = new ();
				// This clone is what receives the merge redirects below and is what is written as
				// JSON.
				var withouttexHeader = matData.header.Clone();

				bool mergeDone = false;
				Texture2D occlusion = matData.GetTextureFromDictionary("occlusion");
				Texture2D glossiness = matData.GetTextureFromDictionary("glossiness");
				Texture2D metallic = matData.GetTextureFromDictionary("metallic");
				string mergedTextureName = null;
				int sameSizeTexCount = 0;
				// A merge is considered only when some pair of the three maps is present and
				// distinct; e.g. occlusion and glossiness being the same texture with no metallic
				// map means no merge.
				if ((occlusion != null && glossiness != null && occlusion != glossiness) || (glossiness != null && metallic != null && glossiness != metallic) || (metallic != null && occlusion != null && metallic != occlusion))
				{
					// commonSize is folded across the three textures by ConditionalGetMaxSize
					// starting from null; a texture joins the merge only if its width and height
					// equal it, otherwise its local is set to null and it is saved as its own
					// chunk.
					var commonSize = TexturesUtility.ConditionalGetMaxSize(null, occlusion);
					commonSize = TexturesUtility.ConditionalGetMaxSize(commonSize, glossiness);
					commonSize = TexturesUtility.ConditionalGetMaxSize(commonSize, metallic);

					if (commonSize != null && metallic != null)
					{
						if (metallic.width == commonSize.Value.x && metallic.height == commonSize.Value.y)
						{
							sameSizeTexCount++;
							// The merged chunk is named after the first matching map in the order
							// metallic, glossiness, occlusion; e.g. with metallic and glossiness
							// at 512x512, occlusion at 256x256 and commonSize 512x512, the count
							// is 2, the name is "metallic", and occlusion stays separate.
							if (string.IsNullOrEmpty(mergedTextureName))
							{
								mergedTextureName = "metallic";
							}
						}
						else
						{
							metallic = null;
						}
					}

					if (commonSize != null && glossiness != null)
					{
						if (glossiness.width == commonSize.Value.x && glossiness.height == commonSize.Value.y)
						{
							sameSizeTexCount++;
							if (string.IsNullOrEmpty(mergedTextureName))
							{
								mergedTextureName = "glossiness";
							}
						}
						else
						{
							glossiness = null;
						}
					}

					if (commonSize != null && occlusion != null)
					{
						if (occlusion.width == commonSize.Value.x && occlusion.height == commonSize.Value.y)
						{
							sameSizeTexCount++;
							if (string.IsNullOrEmpty(mergedTextureName))
							{
								mergedTextureName = "occlusion";
							}
						}
						else
						{
							occlusion = null;
						}
					}
				}

				// At least two same-size maps are needed, since merging a single map saves
				// nothing.
				if (sameSizeTexCount > 1)
				{
					if (verbose)
					{
						Debug.Log("merging " + sameSizeTexCount + " textures into " + mergedTextureName);
					}

					// Each merged channel's textureName is pointed at the merged chunk, which
					// makes the loop below skip it and lets the reader share the one texture back
					// to all of them.
					if (metallic != null)
					{
						var channel = withouttexHeader.channels.FirstOrDefault(x => x.channelName == "metallic");
						if (channel != null)
						{
							channel.textureName = mergedTextureName;
						}
					}

					if (glossiness != null)
					{
						var channel = withouttexHeader.channels.FirstOrDefault(x => x.channelName == "glossiness");
						if (channel != null)
						{
							channel.textureName = mergedTextureName;
						}
					}

					if (occlusion != null)
					{
						var channel = withouttexHeader.channels.FirstOrDefault(x => x.channelName == "occlusion");
						if (channel != null)
						{
							channel.textureName = mergedTextureName;
						}
					}

					// Maps that were nulled for size mismatch are passed as null.
					var mergedTexture = TexturesUtility.MergeTextureChannels(occlusion, glossiness, metallic);
					yield return null;

					if (verbose)
					{
						Debug.Log("saving pixels for MERGED channel <color=green>" + mergedTextureName + "</color>");
					}

					byte[] textureData = mergedTexture.EncodeToPNG();

					// Destroy is used in play mode and DestroyImmediate outside it, since deferred
					// destruction is only processed while playing.
					if (Application.isPlaying)
					{
						UnityEngine.Object.Destroy(mergedTexture);
					}
					else
					{
						UnityEngine.Object.DestroyImmediate(mergedTexture);
					}

					yield return null;

					if (textureData != null)
					{
						chunks.Add(mergedTextureName, textureData);
					}

					mergeDone = true;
				}

				foreach (var channel in withouttexHeader.channels)
				{
					if (verbose)
					{
						Debug.Log("saving pixels for channel " + channel.channelName + " (textureName= " + channel.textureName + ")");
					}

					// Channels that borrow another channel's texture write no chunk of their own.
					if (channel.channelName != channel.textureName)
					{
						continue;
					}

					// The owner of the merged chunk is skipped too, because its name is already a
					// key in chunks and a second Add would throw.
					if (mergeDone && ((metallic != null && channel.channelName == "metallic") || (glossiness != null && channel.channelName == "glossiness") || (occlusion != null && channel.channelName == "occlusion")))
					{
						continue;
					}

					if (verbose)
					{
						Debug.Log("not skipped <color=green>" + channel.channelName + "</color>");
					}

					// A null result means the channel has nothing to store, so no chunk is written
					// and only its header values remain.
					var textureData = channel.GetPixels();
					yield return null;

					if (textureData != null)
					{
						chunks.Add(channel.channelName, textureData);
					}
				}

				// Layout: tag, Int32 header byte count, UTF-16 header bytes, Int32 chunk count,
				// then for each chunk a BinaryWriter length-prefixed name, an Int32 byte count and
				// the bytes; DeserializeCoroutine reads the same fields in the same order.
				using (var ms = new MemoryStream())
				using (var bw = new BinaryWriter(ms))
				{
					bw.Write(FORMAT_TAG);

					var json = JsonUtility.ToJson(withouttexHeader);
					var bytes = Encoding.Unicode.GetBytes(json);
					bw.Write(bytes.Length);
					bw.Write(bytes);

					bw.Write(chunks.Count);
					foreach (var entry in chunks)
					{
						bw.Write(entry.Key);
						bw.Write(entry.Value.Length);
						bw.Write(entry.Value);
					}
					result = ms.GetBuffer();
				}

				CallCompletedWithSuccess();
			}
		}

		/// <summary>
		/// Rebuilds a material either from a byte array or from a provider that is read when the
		/// coroutine starts; if no target object is given, one is created.
		/// </summary>
		public class DeserializeCoroutine : BaseCoroutine, CoroutineProvider<DorleniaMaterialFormat>
        {
			DorleniaMaterialFormat matData;

            byte[] binaryData;
			ContentProvider<byte[]> binaryProvider;

            public DeserializeCoroutine(byte[] binaryData, DorleniaMaterialFormat matData = null)
			{
				this.matData = matData;
				this.binaryData = binaryData;
                binaryProvider = null;
			}

			public DeserializeCoroutine(ContentProvider<byte[]> binaryProvider, DorleniaMaterialFormat matData = null)
			{
                this.matData = matData;
				binaryData = null;
				this.binaryProvider = binaryProvider;
			}

            public DorleniaMaterialFormat GetContent()
            {
                return matData;
            }

            /// <summary>
            /// Does nothing besides logging, so the returned object and its textures stay with the
            /// caller.
            /// </summary>
            public void FreeContent()
            {
				Debug.LogWarning("Content can't be freed, texture isn't a local resource");
			}

			public override IEnumerator MainCoroutine()
            {
                if (binaryProvider != null)
                {
                    binaryData = binaryProvider.GetContent();
                }

                if (verbose)
                {
                    Debug.Log("binaryData length = " + binaryData.Length);
                }

                Dictionary<string, byte[]> chunks;
                byte[] headerData;
                using (var ms = new MemoryStream(binaryData))
                using (var br = new BinaryReader(ms))
                {
                    // Reading stops at the tag, so a file with a different tag is rejected before
                    // any length is trusted.
                    if (!br.ReadBytes(FORMAT_TAG.Length).SequenceEqual(FORMAT_TAG))
                    {
						CallCompletedWithFailure(-1, "invalid format");
                        yield break;
                    }
                    
                    // A duplicate chunk name throws in Add, and a stream that ends inside an Int32
                    // throws, both reported as failure.
                    try
                    {
						int chunkBytesCount = br.ReadInt32();
                        headerData = br.ReadBytes(chunkBytesCount);

						int chunkCount = br.ReadInt32();
						chunks = new(chunkCount);
						
						for (int i = 0; i < chunkCount; ++i)
						{
							var chunkId = br.ReadString();
							chunkBytesCount = br.ReadInt32();

							if (verbose)
							{
								Debug.Log("chunk " + i + ", name= " + chunkId + ", length=" + chunkBytesCount);
							}

							var chunkData = br.ReadBytes(chunkBytesCount);

							chunks.Add(chunkId, chunkData);
						}
					} 
                    catch (Exception e)
                    {
						CallCompletedWithFailure(e);
                        yield break;
					}
                }

                if (verbose)
                {
                    Debug.Log("chunks to process: " + chunks.Count);
                }

                Material mat;
                try
                {
                    // The header is decoded with the same UTF-16 encoding used when writing, then
                    // passed through AdjustForVersion before its shader type picks the shader by
                    // name.
                    var headerJson = Encoding.Unicode.GetString(headerData);
                    if (matData == null)
                    {
                        matData = new DorleniaMaterialFormat();
                    }
                    matData.header = JsonUtility.FromJson<DorleniaMaterialHeader>(headerJson);
                    matData.header.AdjustForVersion();

                    mat = new Material(Shader.Find(DorleniaMaterialHeader.ShaderNameFromType(matData.header.shader)));
                    mat.name = matData.header.keyName;
                    if (verbose)
                    {
                        Debug.Log("deserialized keyName= " + mat.name);
                    }
				} 
                catch (Exception e)
				{
					CallCompletedWithFailure(e);
					yield break;
				}

				var header = matData.header;

				// Real time is used for slicing: after each channel, the coroutine yields once
				// more than 0.2 s have passed since the last yield.
				float lastTime = Time.realtimeSinceStartup;

				foreach (var channel in header.channels)
                {
                    try 
                    {
                        if (verbose)
                        {
                            Debug.Log("processing chunk " + channel.channelName);
                        }	

						byte[] chunkData = null;
                        // A channel with no chunk gets null data, so UpdateInMaterial applies only
                        // its scalar values; borrowed textures are bound in the later pass.
                        if (!chunks.TryGetValue(channel.channelName, out chunkData))
                        {
                            chunkData = null;
                        }

						// After the texture property, arguments follow the order in which the
						// channel was built: min strength, max strength, color, HDR intensity,
						// then extra values, with an empty string filling an unused slot.
						switch (channel.channelName)
						{
							case "albedo":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "", "", "_Color", "_HdrIntensity");
								break;

							case "normal":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "", "_BumpScale");
								break;


							case "metallic":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_MetallicMinBlend", "_Metallic");
								break;

							case "glossiness":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_GlossinessMinBlend", "_Glossiness");
								break;

							case "roughness":
								channel.UpdateInMaterial(mat, chunkData,  GetShaderTextureParameter(channel.channelName));

								// Roughness is mapped onto the glossiness properties; without a
								// texture _Glossiness becomes 1 minus maxStrenght, e.g. 0.3 gives
								// 0.7, and with a texture the min and max values are written
								// crosswise.
								if (string.IsNullOrEmpty(channel.textureName))
								{
									if (mat.HasProperty("_GlossinessMinBlend"))
									{
										mat.SetFloat("_GlossinessMinBlend", 0);
									}

									if (mat.HasProperty("_Glossiness"))
									{
										mat.SetFloat("_Glossiness", 1 - channel.maxStrenght);
									}
								}
								else
								{
									if (mat.HasProperty("_GlossinessMinBlend"))
									{
										mat.SetFloat("_GlossinessMinBlend", channel.maxStrenght);
                                    }
			
									if (mat.HasProperty("_Glossiness"))
									{
										mat.SetFloat("_Glossiness", channel.minStrenght);
									}
								}
								break;

							case "occlusion":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_OcclusionMinBlend", "_OcclusionMaxBlend");
								break;

							case "blend":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_BlendMaskMinBlend", "_BlendMaskScale", "_SecondaryColor", "_SecondaryHdrIntensity");
								break;

							case "opacity":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_Cutoff");
								break;

							case "fresnel":
								// A power of 0.01 or less, e.g. 0, becomes 4.
								if (channel.minStrenght <= 0.01f)
								{
									channel.minStrenght = 4.0f;   // default value, dont affect old materials
								}
                                channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_FresnelPower", "_FresnelOpacity", "_FresnelColor", "", "_FresnelBlend");
                                // Enabling is forced because a fresnel channel is only written
                                // when fresnel was enabled.
                                mat.SetInt("_FresnelEnable", 1);
								break;

							case "clearcoat":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_CoatGlossiness", "_CoatBumpScale", "_CoatSpecular", "", "_CoatTilingX", "_CoatTilingY");
								break;

							case "flakes":
								channel.UpdateInMaterial(mat, chunkData, GetShaderTextureParameter(channel.channelName), "_FlakesDensity", "_FlakesNormalStrength", "", "", "_FlakesSpeed", "_FlakesMinViewDist", "_FlakesMaxViewDist");
								break;

							default:
								// Unknown channels are still registered below, so their texture
								// stays reachable by label.
								Debug.LogWarning("Unsupported texture channel " + channel.channelName);
								break;
						}

						// Re-registers whatever texture the channel now holds, rebuilding the
						// label maps the pass below depends on.
						matData.AddTextureToDictionary(channel);
					} 
                    catch (Exception e)
                    {
                        CallCompletedWithFailure(e);
                        yield break;
                    }

                    if (Time.realtimeSinceStartup - lastTime > 0.2f)
					{
						lastTime = Time.realtimeSinceStartup;
						yield return null;
					}
				}

                try
                {
					//insert again merged texture in the right channel
					foreach (var channel in header.channels)
					{
						// Runs after every channel is loaded, so a borrowing channel resolves its
						// owner regardless of where the owner sits in the list; e.g. glossiness
						// with textureName "metallic" gets the metallic texture bound as
						// _GlossMap.
						if (channel.texture != null)
						{
							continue;
						}

						if (!string.IsNullOrEmpty(channel.textureName) && (channel.textureName != channel.channelName))
						{
							if (verbose)
							{
								Debug.Log("assigning texture " + channel.textureName + " into channel " + channel.channelName);
							}

							channel.texture = matData.GetTextureFromDictionary(channel.textureName);
                            mat.SetTexture(GetShaderTextureParameter(channel.channelName), channel.texture);
						}
					}

					// A MasterGlass material with no opacity channel gets a cutoff of zero.
					if (header.shader == DorleniaMaterialHeader.ShaderTypes.MasterGlass)
					{
						if (!header.channels.Exists(x => x.channelName == "opacity"))
						{
							mat.SetFloat("_Cutoff", 0);
						}
					}
					
					mat.SetFloat("_UVrotation", header.uvRotation);
					mat.mainTextureScale = header.tiling;
					mat.mainTextureOffset = header.offset;

					if (mat.HasProperty("_InvertOpacity"))
					{
						mat.SetInt("_InvertOpacity", header.invertOpacity);
					}

					mat.UpdateMaterialProperties();
                    // The material is assigned only here, after every step above has succeeded.
                    matData.material = mat;
                }
                catch (Exception e)
                {
					CallCompletedWithFailure(e);
					yield break;
				}

				CallCompletedWithSuccess();
			}
		}
    }
}  
