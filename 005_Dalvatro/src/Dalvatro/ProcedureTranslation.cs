/*
 * Stores procedure and checklist translations as JSON files, one per language, and moves text
 * between them and the live procedure, checklist and scene. CreateFromProcedure extracts
 * translatable items from a procedure and its checklist. CreateNewLanguage and AlignWithDefault
 * keep another language's item list keyed like the default one. Deserialize and Serialize read and
 * write the local file for a language. The SetLanguageIn methods push items back, each taking only
 * its own element category, non-empty text, and statuses other than DEFAULT and NONE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorlenia;
using UnityEngine;

namespace Dalvatro {

    /// <summary>
    /// class to contain a single translatable unit
    /// </summary>
    [Serializable]
    public class ProcedureTranslationItem {

        /// <summary>
        /// The element category decides which SetLanguageIn method applies the item and whether its
        /// text names a media file.
        /// </summary>
        public ProcedureTranslatableElementType type;
        public string key;
        public string text;
        /// <summary>
        /// Starts as NONE; items in DEFAULT or NONE are never written back into the procedure,
        /// checklist or scene.
        /// </summary>
        public ProcedureTranslationStatus status = ProcedureTranslationStatus.NONE;

        // step for faster procedure look up, this is the uid
        [NonSerialized]
        public int step = -1;

        public ProcedureTranslationItem() { }

        /// <summary>
        /// Copies type, key and step, but leaves text null and resets status to NONE; the copy is
        /// an untranslated slot that the apply methods skip until it is filled.
        /// </summary>
        public ProcedureTranslationItem( ProcedureTranslationItem other ) {

            this.type = other.type;
            this.key = other.key;
            this.status = ProcedureTranslationStatus.NONE;

            this.step = other.step;

        }

    } // class ProcedureTranslationItem

    /// <summary>
    /// The serializable root class for translations
    /// </summary>
    [Serializable]
    public class ProcedureTranslationData {

        /// <summary>
        /// Written into new instances as their version; AdjustVersion is called on each loaded
        /// file.
        /// </summary>
        private static readonly int CURRENT_VERSION = 0;

        #region member methods / members

        public void AdjustVersion() {

        }

        public int version = CURRENT_VERSION;
        public string language = "en";
        /// <summary>
        /// Not serialised; AlignWithDefault sets it when it overwrites a DEFAULT item's text with a
        /// different text.
        /// </summary>
        [NonSerialized]
        public bool isDirty = false;
        public List< ProcedureTranslationItem > list = new List< ProcedureTranslationItem >();

        #endregion

    } // class ProcedureTranslationData


    /// <summary>
    /// Class to hold all procedure and checklist translation methods
    /// </summary>
    public static class ProcedureTranslation {

        #region member methods / members

        /// <summary>
        /// Items with this key are skipped by SetLanguageInProcedure.
        /// </summary>
        private const string PROC_NAME_KEY = "name";
        private const string PROC_DESCRIPTION_KEY = "description";
        /// <summary>
        /// Prefix of step-name keys, followed by the step uid, e.g. uid 12 gives "STEP_NAME:12".
        /// </summary>
        private const string STEP_NAME_KEY = "STEP_NAME:";

        /// <summary>
        /// Writes to the per-language local path that procInfo gives.
        /// </summary>
        public static void Serialize( this ProcedureTranslationData data, ProcedureInfo procInfo ) {
            string path = procInfo.GetLocalTranslationFilePath( data.language );
            Serialize( data, path );
        }

        public static void Serialize( this ProcedureTranslationData data, string filePath ) {
            
            // JsonUtility writes the public fields but leaves out the [NonSerialized] isDirty and
            // step; the directory is created if missing. Errors are logged and swallowed, so the
            // caller gets no failure signal.
            try {
                string dataStr = JsonUtility.ToJson( data );
                string directory = System.IO.Path.GetDirectoryName(filePath);
                if (!System.IO.Directory.Exists(directory)) {
                    System.IO.Directory.CreateDirectory(directory);
                }
                System.IO.File.WriteAllText( filePath, dataStr );
            } catch (Exception e) {
                Debug.LogException( e );
            }

        }

        /// <summary>
        /// Returns null when the file is missing, when parsing yields null, or when reading or
        /// parsing throws; every case except a missing file is logged.
        /// </summary>
        public static ProcedureTranslationData Deserialize( ProcedureInfo procInfo, string language) {

            string filePath = procInfo.GetLocalTranslationFilePath( language );

            if (System.IO.File.Exists(filePath)) {
                try {
                    var dataStr = System.IO.File.ReadAllText(filePath);
                    var data = JsonUtility.FromJson<ProcedureTranslationData>( dataStr );
                    if (data != null) {
                        data.AdjustVersion();
                    } else {
                        Debug.LogError( "Corrupted translation file: " + filePath );
                    }
                    return data;
                } catch (Exception e) {
                    Debug.LogException( e );
                }
            }

            return null;

        }

        /// <summary>
        /// Procedure categories are text, image, video and PDF tied to the procedure;
        /// SetLanguageInProcedure applies only these.
        /// </summary>
        private static bool IsProcedureElement( ProcedureTranslatableElementType type ) {
            return type == ProcedureTranslatableElementType.PROC_TEXT || type == ProcedureTranslatableElementType.PROC_IMAGE || type == ProcedureTranslatableElementType.PROC_VIDEO || type == ProcedureTranslatableElementType.PROC_PDF;
        }

        private static bool IsChecklistElement( ProcedureTranslatableElementType type ) {
            return type == ProcedureTranslatableElementType.CHECKLIST_TEXT || type == ProcedureTranslatableElementType.CHECKLIST_IMAGE;
        }

        /// <summary>
        /// Scene categories are 3D text and panel image, video and PDF.
        /// </summary>
        private static bool IsSceneElement( ProcedureTranslatableElementType type ) {
            return type == ProcedureTranslatableElementType.TEXT_3D || type == ProcedureTranslatableElementType.PANEL_IMAGE || type == ProcedureTranslatableElementType.PANEL_VIDEO || type == ProcedureTranslatableElementType.PANEL_PDF;
        }

        /// <summary>
        /// Types whose text is a shared media file name: panel and procedure image, video and PDF.
        /// These drive the shared media download and SetLanguageInSceneMedia.
        /// </summary>
        public static bool RequireSharedMediaFile( ProcedureTranslatableElementType type ) {
            return type == ProcedureTranslatableElementType.PANEL_IMAGE || type == ProcedureTranslatableElementType.PANEL_VIDEO || type == ProcedureTranslatableElementType.PANEL_PDF
                   || type == ProcedureTranslatableElementType.PROC_IMAGE || type == ProcedureTranslatableElementType.PROC_VIDEO || type == ProcedureTranslatableElementType.PROC_PDF;
        }

        /// <summary>
        /// Only checklist images name a file in the checklist template assets folder.
        /// </summary>
        public static bool RequireChecklistMediaFile( ProcedureTranslatableElementType type ) {
            return type == ProcedureTranslatableElementType.CHECKLIST_IMAGE;
        }

        /// <summary>
        /// Builds a language with the same keys, types and steps as the default, all of them
        /// untranslated (no text, status NONE).
        /// </summary>
        public static ProcedureTranslationData CreateNewLanguage( ProcedureTranslationData defaultLanguage, string language ) {

            ProcedureTranslationData data = new ProcedureTranslationData();
            data.language = language;

            foreach ( var item in defaultLanguage.list ) {
                data.list.Add( new ProcedureTranslationItem( item ) );
            }

            return data;

        }

        /// <summary>
        /// If the procedure was changed, align the translation keys with the default one
        /// </summary>
        public static void AlignWithDefault( this ProcedureTranslationData data, ProcedureTranslationData defaultLanguage ) {

            // A null on either side leaves data untouched.
            if ( data == null || defaultLanguage == null )
                return;

            // since there can be repeated keys (changing the key of a checklist), we need to be careful when iterating the data
            // once we iterate a key we have to remove all other entries with that same key
            // so, let's form a dictionary
            Dictionary< string, List< ProcedureTranslationItem > > transDict = new Dictionary< string, List< ProcedureTranslationItem > >( data.list.Count );
            // Groups items by key, since a key can appear more than once; a key that appears once
            // maps to a one-element list.
            foreach ( var transItem in data.list ) {
                List< ProcedureTranslationItem > itemList;
                if ( !transDict.TryGetValue( transItem.key, out itemList ) ) {
                    itemList = new List< ProcedureTranslationItem >();
                    transDict[ transItem.key ] = itemList;
                }

                itemList.Add( transItem );

            }

            List< ProcedureTranslationItem > newList = new List< ProcedureTranslationItem >( data.list.Count );

            // The result follows the default's order and keys; items whose key the default lacks
            // are dropped.
            foreach ( var item in defaultLanguage.list ) {

                List< ProcedureTranslationItem > list;
                bool found = transDict.TryGetValue( item.key, out list );
                if ( found ) {
                    // A single entry is taken whatever its type; with duplicates the first one of
                    // the same type wins. Example: key k exists as CHECKLIST_TEXT and
                    // CHECKLIST_IMAGE and the default asks for CHECKLIST_IMAGE, so the second
                    // entry is kept.
                    var foundItem = list.Count == 1 ? list[0] : list.FirstOrDefault( (o) => { return o.type == item.type; } );
                    bool foundInList = foundItem != null;
                    if ( foundInList ) {
                        // DEFAULT items follow the default text; items with any other status keep
                        // their translation.
                        if ( foundItem.status == ProcedureTranslationStatus.DEFAULT ) {
                            if (foundItem.text != item.text) {
                                data.isDirty = true;
                            }
                            foundItem.text = item.text;
                        }
                        newList.Add( foundItem );
                    } else {
                        // No duplicate matched the type, so an untranslated copy is made.
                        newList.Add( new ProcedureTranslationItem( item ) );
                    }

                } else {

                    // A key that is new in the default gets an untranslated slot.
                    newList.Add( new ProcedureTranslationItem( item ) );

                }

            }

            // Replaces the list wholesale; isDirty is set only by a DEFAULT text change, not by
            // added or dropped items.
            data.list = newList;

        }

        /// <summary>
        /// Creates a ProcedureTranslationData from a DorleniaAnimation
        /// </summary>
        public static ProcedureTranslationData CreateFromProcedure( DorleniaAnimation proc, ProcedureChecklist checklist ) {

            if ( proc == null ) {
                Debug.LogError( "proc==null in ProcedureTranslation.CreateFromProcedure" );
                return null;
            }

            ProcedureTranslationData data = new ProcedureTranslationData();
            // The procedure's own language becomes the language of the data.
            data.language = proc.language;

            // description
            if ( !string.IsNullOrEmpty( proc.description ) ) {

                // The description is stored only when non-empty, and as USER_MADE so that the
                // apply step writes it back.
                data.list.Add( new ProcedureTranslationItem() {
                    type = ProcedureTranslatableElementType.PROC_TEXT,
                    key = PROC_DESCRIPTION_KEY,
                    step = -1,
                    text = proc.description,
                    status = ProcedureTranslationStatus.USER_MADE
                } );

            }

            // procedure steps / commands
            foreach ( var step in proc.steps ) {

                // Base steps, unnamed steps and steps still named "Step" get no entry.
                if ( !step.isBaseStep && !string.IsNullOrEmpty( step.name ) && step.name != "Step" ) {

                    data.list.Add( new ProcedureTranslationItem() {
                        type = ProcedureTranslatableElementType.PROC_TEXT,
                        key = STEP_NAME_KEY + step.uid.ToString(),
                        step = step.uid,
                        text = step.name,
                        status = ProcedureTranslationStatus.USER_MADE
                    } );

                }

                foreach ( var cmd in step.commands ) {
                    // Commands build their own items; SetLanguageInProcedure maps those keys back
                    // to commands through BaseCommand.TranslationKeyToUid.
                    if ( cmd.RequireTranslation() ) {
                        data.list.Add( cmd.GetTranslationData() );
                    }
                }

            }

            // checklist
            if ( checklist != null ) {

                // pages & elements
                foreach ( var pages in checklist.pages ) {
                    foreach ( var element in pages.elements ) {
                        if ( element.RequireTranslation() ) {
                            // A table contributes several items via GetCompositeTranslationDatas;
                            // every other element contributes one.
                            if ( element is TableElement ) {
                                TableElement tableElement = ( element as TableElement );
                                data.list.AddRange( tableElement.GetCompositeTranslationDatas( pages ) );
                            } else {
                                data.list.Add( element.GetTranslationData( pages ) );
                            }

                        }
                    }
                }

            }

            return data;

        }

        /// <summary>
        /// Replaces in the given procedure the given translation
        /// </summary>
        public static void SetLanguageInProcedure( DorleniaAnimation proc, ProcedureTranslationData data ) {

            if ( proc == null ) {
                Debug.LogError( "proc==null in ProcedureTranslation.SetLanguageInProcedure" );
                return;
            }

            if ( data == null )
                return;

            // proc text
            foreach ( var item in data.list.Where( ( x ) => IsProcedureElement( x.type ) && !string.IsNullOrEmpty( x.text ) ) ) {
                
                // The name key and untranslated or DEFAULT items are skipped.
                if (item.status == ProcedureTranslationStatus.DEFAULT || item.status == ProcedureTranslationStatus.NONE || item.key == PROC_NAME_KEY)
                    continue;

                if ( item.key == PROC_DESCRIPTION_KEY ) {

                    proc.description = item.text;

                } else if ( item.key.StartsWith( STEP_NAME_KEY ) ) {
                    int uid;
                    // Strips the 10-character prefix and parses the rest, e.g. "STEP_NAME:12"
                    // gives uid 12; a rest that is not an integer is logged as a bad format.
                    if ( int.TryParse( item.key.Remove( 0, STEP_NAME_KEY.Length ), out uid ) ) {
                        DorleniaStep step = proc.GetStepByUid( uid );
                        if ( step != null ) {
                            step.name = item.text;
                        } else {
                            Debug.LogWarning( string.Format("mismatching key {0}, step with uid={1} not found, in translation {2}, text = {3}",item.key,uid,item.type,item.text) );
                        }
                    } else {
                        Debug.LogWarning( string.Format( "bad format key {0}, in translation {1}, text = {2}", item.key, item.type, item.text ) );
                    }

                } else {
                    int cmdUid;
                    // Any other key is tried as a command key; a command that is missing or no
                    // longer requires translation is skipped without a log.
                    if ( BaseCommand.TranslationKeyToUid( item.key, out cmdUid ) ) {
                        BaseCommand cmd = proc.GetCommandByUid( cmdUid );
                        if ( cmd != null && cmd.RequireTranslation() ) {
                            cmd.SetTranslationData( item );
                        }
                    } else {
                        Debug.LogWarning( string.Format( "unrecognized procedure key {0} in translation {1}, text = {2}", item.key, item.type, item.text ) );
                    }
                }

            }

        }

        /// <summary>
        /// Replaces in the given checklist the given translation
        /// </summary>
        public static void SetLanguageInChecklist( ProcedureChecklist checklist, ProcedureTranslationData data ) {

            if ( checklist == null ) {
                Debug.LogError("checklist==null in ProcedureTranslation.SetLanguageInChecklist");
                return;
            }

            // The checklist's language is set, or cleared to null, even when there is no data to
            // apply.
            checklist.language = data != null ? data.language : null;
            if ( data == null )
                return;

            // Checklist
            foreach ( var item in data.list.Where( ( x ) => IsChecklistElement( x.type ) && !string.IsNullOrEmpty( x.text ) ) ) {
                if ( item.status != ProcedureTranslationStatus.DEFAULT && item.status != ProcedureTranslationStatus.NONE ) {

                    int uid, subUid;
                    // Only the element uid is used for the lookup; elements that are missing or do
                    // not require translation are skipped.
                    if ( ChecklistElement.TranslationKeyToUid( item.key, out uid, out subUid ) ) {
                        ChecklistElement element = checklist.GetElementByUid( uid );
                        if ( element != null && element.RequireTranslation() ) {
                            element.SetTranslationData( item );
                        }
                    } else {
                        Debug.LogWarning( string.Format("unrecognized checklist key {0} in translation {1}, text = {2}",item.key,item.type,item.text) );
                    }

                }
            }

        }

        public static void SetLanguageInSceneModels( ProcedureTranslationData data, ObjectSystemFacade objectSystem ) {

            if ( data == null )
                return;

            // 3d text
            foreach ( var item in data.list.Where( ( x ) => IsSceneElement( x.type ) && !string.IsNullOrEmpty( x.text ) ) ) {

                if ( item.status != ProcedureTranslationStatus.DEFAULT && item.status != ProcedureTranslationStatus.NONE ) {

                    // Of the scene categories, only TEXT_3D is applied here, through the alphabet
                    // manager by key; panel items are handled by SetLanguageInSceneMedia.
                    if ( item.type == ProcedureTranslatableElementType.TEXT_3D ) {
                        ManagersHUB.instance.mngAlphabet.Translate3dText( item.key, item.text );
                    }

                }

            }

        }

        public static void SetLanguageInSceneMedia( ProcedureTranslationData data, ObjectSystemFacade objectSystem ) {

            if ( data == null )
                return;

            // panels
            foreach ( var item in data.list.Where( ( x ) => IsSceneElement( x.type ) && RequireSharedMediaFile( x.type ) && !string.IsNullOrEmpty( x.text ) ) ) {

                if ( item.status != ProcedureTranslationStatus.DEFAULT && item.status != ProcedureTranslationStatus.NONE ) {

                    // Only panel image, video and PDF items pass the filter; each one sets the
                    // panel identified by its key to the named file, so objectSystem must be
                    // non-null whenever such an item qualifies.
                    objectSystem.SetPanelContent( item.key, item.text );

                }

            }
        }

        #endregion

    } // class ProcedureTranslation


} // namespace Dalvatro
