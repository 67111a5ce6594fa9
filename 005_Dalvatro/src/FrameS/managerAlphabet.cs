/*
 * Builds 3D text models from per-character prefabs and saves them per slide.
 * Create3dTextFromRemote instantiates a root object, lays the phrase out with PhraseTo3dText, and
 * runs PrepareModelCoroutine blocking so the text is registered as a model flagged is3dText.
 * Serialize3dText writes the Info3dText data of every such model to a JSON file named after the
 * current slide, and Deserialize3dText rebuilds the texts from it. Translation destroys a text
 * model, recreates it under the same id with the new wording, and reapplies its stored root
 * material.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.TextCore;
using Dorlenia;
using Dorlenia.ExtendGameObjects;

namespace FrameS
{
    public class managerAlphabet : MonoBehaviour
    {
        [Serializable]
        public class Text3dSerialized
        {

            public int version;
            public List<Info3dTextData> text3dList = new List<Info3dTextData>();

        }

        /// <summary>
        /// Version 2 and above draw characters from listaCharPrefsNew and split diacritics first;
        /// version 1 uses listaCharPrefs.
        /// </summary>
        public const int VERSION = 2;

        public List<CharacterAlphabet> listaCharPrefs = new List<CharacterAlphabet>();
        public List<CharacterAlphabet> listaCharPrefsNew = new List<CharacterAlphabet>();

        public GameObject spawnAlph;
        public float space = 0.1f;
        public float ret = 0.2f;
        public TMPro.TMP_FontAsset fontAsset;

        float fixedCharOffset = .015f;
        /// <summary>
        /// When false, characters go straight under the text root instead of per-word containers;
        /// it is set from the file version on load.
        /// </summary>
        bool splitWords = true;
        private int fileVersion = VERSION;

        /// <summary>
        /// Characters advance toward negative x: each is placed at Col minus half its width, and
        /// Col then drops by its width plus fixedCharOffset. With 0.1-wide glyphs the first sits at
        /// -0.05, Col becomes -0.115, and the second sits at -0.165. A space drops Col by space; a
        /// line break lowers Rig by ret and resets Col. Both start a new container.
        /// </summary>
        private void PhraseTo3dText(string phrase, GameObject container, int version)
        {
            var numLine = 0;
            var numWord = 0;

            float first = 0;
            float Col = 0;
            float Rig = 0;

            float last3 = 0;
            var isNumeric = false;
            var shift = 0f;
            GameObject wordContainer = CreateWordContainer(numWord, container);

            for (int i = 0; i < phrase.Length; i++)
            {
                if (phrase[i] == Environment.NewLine.ToCharArray()[0] || phrase[i] == '\n' || phrase[i] == 11)
                {
                    Rig -= ret;
                    Col = 0;
                    numLine++;
                    wordContainer = CreateWordContainer(numLine + numWord, container);
                }
                else
                {
                    // first ends as the most negative Col reached, which the final loop uses to
                    // centre the text horizontally.
                    if (first > Col)
                        first = Col;

                    if (phrase[i] == ' ')
                    {
                        Col -= space;
                        numWord++;
                        wordContainer = CreateWordContainer(numLine + numWord, container);
                    }
                    else
                    {
                        CharacterAlphabet chr = null;
                        if (version > 1)
                        {
                            chr = listaCharPrefsNew.Find(p => p.character == phrase[i]);
                            if (chr == null)
                                chr = listaCharPrefsNew.Find(p => p.character == '?');

                            // The flag is recomputed for each character in this branch and stays
                            // false for version 1 text.
                            isNumeric = CharUnicodeInfo.GetUnicodeCategory(phrase[i]) == UnicodeCategory.NonSpacingMark;
                        }
                        else
                        {
                            chr = listaCharPrefs.Find(p => p.character == phrase[i]);
                            if (chr == null)
                                chr = listaCharPrefs.Find(p => p.character == '?');
                        }

                        var cl = Instantiate(chr.prefsAlphabeto, splitWords ? wordContainer.transform : container.transform);
                        cl.name = chr.character.ToString();
                        var bnd = cl.CalculateBounds(true);
                        if (isNumeric)
                        {
                            // last3 holds minus the previous glyph's width, so a mark placed after
                            // a 0.1 glyph, with Col at -0.115, lands at -0.115 + 0.05 + 0.015 =
                            // -0.05. That is the previous glyph's centre, and Col does not
                            // advance.
                            cl.transform.localPosition = new Vector3(Col - last3 / 2f + fixedCharOffset, Rig, 0);
                        }
                        else
                        {
                            cl.transform.localPosition = new Vector3(Col - bnd.extents.x, Rig, 0);
                            last3 = -bnd.size.x;

                            Col += last3 - fixedCharOffset;
                        }
                    }
                }
            }

            // Shifts each direct child, meaning word containers or, when splitWords is off,
            // characters. With two lines and ret 0.2 the shift upward is 0.3.
            foreach (Transform child in container.transform)
            {
                child.position = new Vector3(child.position.x - first / 2, child.position.y + ret * (numLine + .5f), child.position.z);
            }
        }

        /// <summary>
        /// Returns null when splitWords is off; the caller then parents characters to the text
        /// root. The words argument only names the container.
        /// </summary>
        private GameObject CreateWordContainer(int words, GameObject line)
        {
            if (!splitWords)
            {
                return null;
            }

            GameObject wordContainer = new GameObject
            {
                name = "word " + words.ToString()
            };
            wordContainer.transform.SetParent(line.transform);
            wordContainer.transform.localPosition = Vector3.zero;
            wordContainer.transform.localRotation = Quaternion.identity;

            return wordContainer;
        }

        public void Create3dTextFromRemote(long id, Vector3 pos, Vector3 rot, string phrase, int version, long modelIdToBeCloned, string translatedPhrase = null, bool refreshProbes = true)
        {
            GameObject textObject = Instantiate(spawnAlph);
            string newPhrase = "";
            // A translated phrase replaces the original and forces the current VERSION layout.
            if (string.IsNullOrEmpty(translatedPhrase))
            {
                newPhrase = phrase;
            }
            else
            {
                newPhrase = translatedPhrase;
                version = VERSION;
            }
            var cleanPhrase = IOUtility.StringToAlphaNum(newPhrase, '_');
            if (cleanPhrase.Length > 20)
            {
                cleanPhrase = cleanPhrase.Substring(0, 20);
            }
            textObject.name = cleanPhrase;
            if (version > 1)
            {
                newPhrase = IOUtility.SplitDiacritics(newPhrase, '_');
            }
            PhraseTo3dText(newPhrase, textObject, version); // VERSION < 2 OR VERSION >=2
            var coroutine = new PrepareModelCoroutine(new BasicContentProvider<GameObject>(textObject), id, true, true, true, false, refreshProbes);
            coroutine.RunBlocking();

            // This replaces the local position that PrepareModelCoroutine set from the bounds.
            textObject.transform.localPosition = pos;
            textObject.transform.eulerAngles = rot;

            Info3dText inf = textObject.GetComponent<Info3dText>();
            inf.data.id = id;
            // The original phrase is stored, not the translation, so later saves and translations
            // start from the source text.
            inf.data.modelName = phrase;
            inf.data.position = pos;
            inf.data.version = version;

        }

        public void Serialize3dText()
        {
            Text3dSerialized ldata = new Text3dSerialized();
            List<DatiNave> lmod = ManagersHUB.instance.modelsMan.naveAttiva.FindAll(x => x.is3dText);
            if (lmod != null)
                foreach (DatiNave dn in lmod)
                {
                    Info3dText inf = dn.gameObject.GetComponent<Info3dText>();
                    ldata.text3dList.Add(inf.data);
                }
            ldata.version = VERSION;

            var jsonText = LitJson.JsonMapper.ToJson(ldata);

            // Deserialize3dText reads the same name, built from text3dFilePart plus the current
            // slide.
            ConfigurationManager.instance.configuration.SaveLocalStatus(GenericSettings<Configuration>.instance.text3dFilePart + ManagersHUB.instance.mngSlides.actualSlide + ".txt", jsonText);
        }

        public void Deserialize3dText()
        {
            string json = ConfigurationManager.instance.configuration.GetFileContent(GenericSettings<Configuration>.instance.text3dFilePart + ManagersHUB.instance.mngSlides.actualSlide + ".txt");
            // se vuoto return
            if (string.IsNullOrEmpty(json))
                return;

            Text3dSerialized ldata = LitJson.JsonMapper.ToObject<Text3dSerialized>(json);
            if (ldata.text3dList.Count > 0)
            {
                // fileVersion and splitWords stay set for later builds; a version 0 file lays text
                // out without word containers. Entries from older files are built with the file's
                // version, whatever version they stored.
                fileVersion = ldata.version;
                splitWords = fileVersion > 0;
                foreach (var data in ldata.text3dList)
                {
                    if (fileVersion < VERSION)
                    {
                        data.version = fileVersion;
                    }
                    Create3dTextFromRemote(data.id, data.position, Vector3.zero, data.modelName, data.version, -1, null, false);
                }
            }
        }

        public void Translate3dText(string guid, string translatedText = null)
        {
            // Ids that do not parse as a long, or that are not 3D text models, are ignored.
            if (long.TryParse(guid, out long id))
            {
                var dati = ManagersHUB.instance.modelsMan.FindNaveById(id);
                if (dati != null && dati.is3dText)
                {
                    Translate3dText(dati, translatedText);
                }
            }
        }

        public void Translate3dText(DatiNave dn, string translatedText = null)
        {

            Info3dText inf = dn.gameObject.GetComponent<Info3dText>();
            if (inf != null)
            {
                TransformLabel tLabel = dn.gameObject.GetComponent<TransformLabel>();
                if (tLabel == null)
                {
                    Debug.LogError("model missing root TransformLabel " + dn.gameObject.name);
                }
                else
                {
                    ManagersHUB.instance.matMan.DestroyAllMaterials(tLabel);
                }
                // Unity's Destroy takes effect at the end of the frame, so the transform can still
                // be read for the rotation passed below.
                Destroy(dn.gameObject);
                ManagersHUB.instance.modelsMan.naveAttiva.Remove(dn);
                ManagersHUB.instance.sharedMatStatus.RemoveModelInitialMaterials(dn.positionIndex);
                Create3dTextFromRemote(inf.data.id, inf.data.position, dn.gameObject.transform.localEulerAngles, inf.data.modelName, inf.data.version, -1, translatedText);
                //new text3d was crated as if it was "remote" mat
                SharedMaterialStatus.NetworkableMatData mt = ManagersHUB.instance.sharedMatStatus.allMatStatus.FirstOrDefault((x) => x.idObj == dn.positionIndex && x.idTransform == 0);
                DatiNave newdn = ManagersHUB.instance.modelsMan.FindNaveById(dn.positionIndex);
                ManagersHUB.instance.matMan.AssignMatFromRemote(mt, newdn.labelsRoot);
                ManagersHUB.instance.sharedMatStatus.AddOrUpdate(mt);
            }



        }

        public Vector2 GetOffsets(char character)
        {
            // Looks the character up by code point in the font's glyph table and returns its
            // horizontal bearings, or zero when it is absent.
            uint code = Convert.ToUInt32(character);
            Glyph glyph;
            if (fontAsset.glyphLookupTable.TryGetValue(code, out glyph))
            {
                Debug.Log(glyph.metrics.horizontalBearingX);
                Debug.Log(glyph.metrics.horizontalBearingY);
                return new Vector2(glyph.metrics.horizontalBearingX, glyph.metrics.horizontalBearingY);
            }
            Debug.Log("char " + code + " not found");
            return Vector2.zero;
        }

    }
}
