/*
 * Defines the checklist page elements that XML serialization maps, going by their Xml and
 * DefaultValue attributes, and how those elements expose their input keys and translatable text.
 * Each element carries an integer uid, and its translation key is that uid, or "uid:subId" for
 * tables and table rows, whose labels or cells are addressed by index. Elements report all their
 * input keys through GetIds and the non-optional ones through GetRequiredIds. They exchange
 * translated text through Get/SetTranslationData, which check an item's key and type before
 * applying it. Table rows hold a list of polymorphic cells, and only cells with text to translate
 * take part in translation.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvatro
{
    /// <summary>
    /// Base class of page elements; its virtual members return nothing, null or false unless a
    /// subclass overrides them, so callers of GetIds and GetRequiredIds must accept null.
    /// </summary>
    public class ChecklistElement
    {
        /// <summary>
        /// Stays -1 until SetUID assigns it; translation keys are built from this number, so it
        /// must be set before keys are read or compared.
        /// </summary>
        public int uid = -1; // Unique ID

        internal void SetUID(int progressiveUID)
        {
            uid = progressiveUID;
        }

        public virtual void DebugLogElement()
        {
        }

        // Get all keys for this element and subelements
        public virtual List<string> GetIds()
        {
            return null;
        }

        public virtual List<string> GetRequiredIds()
        {
            return null;
        }

        /// <summary>
        /// Separator between the element uid and the sub-index in a composite translation key, used
        /// both when parsing and when building one.
        /// </summary>
        static private char[] keySeparator = new char[] { ':' };

        /// <summary>
        /// Splits a translation key into element uid and sub-index. A blank key returns false with
        /// uid -1, "12" gives uid 12 and subId 0, and "12:3" gives uid 12 and subId 3. A key with
        /// more than one separator, such as "1:2:3", logs a warning and returns false. For two
        /// parts the return value reflects only whether the uid part parsed.
        /// </summary>
        public static bool TranslationKeyToUid(string key, out int uid, out int subId)
        {
            uid = -1;
            subId = 0;
            if (string.IsNullOrWhiteSpace(key))
                return false;

            // RemoveEmptyEntries drops empty pieces, so leading, trailing or doubled separators do
            // not count as parts.
            string[] splitKey = key.Split(keySeparator, StringSplitOptions.RemoveEmptyEntries);
            switch (splitKey.Length)
            {
                case 1:
                    // A single part is parsed from the whole key string.
                    return int.TryParse(key, out uid);

                case 2:
                    if (!int.TryParse(splitKey[1], out subId))
                        Debug.LogWarning($"invalid translation key format: {key}");
                    return int.TryParse(splitKey[0], out uid);

                default:
                    Debug.LogWarning($"invalid translation key format: {key}");
                    return false;
            }
        }

        public virtual bool RequireTranslation()
        {
            return false;
        }

        /// <summary>
        /// The plain key is the uid as text, e.g. uid 7 gives "7", and only for elements that
        /// require translation; others get null.
        /// </summary>
        public virtual string GetTranslationKey()
        {
            return RequireTranslation() ? uid.ToString() : null;
        }

        /// <summary>
        /// Appends the sub-index after the separator, so uid 7 and subId 2 give "7:2". If the
        /// element needs no translation the main part is null and interpolates as empty, giving
        /// ":2".
        /// </summary>
        public string GetCompositeTranslationKey(int subId)
        {
            var mainPart = GetTranslationKey();
            return $"{mainPart}{keySeparator[0]}{subId}";
        }

        /// <summary>
        /// Accepts an item only when its key equals this element's plain key and its type matches;
        /// otherwise it logs an error and returns false so the caller leaves the element unchanged.
        /// </summary>
        protected bool ValidateTranslationData(ProcedureTranslationItem data, ProcedureTranslatableElementType wantedType)
        {
            if (data.key != this.GetTranslationKey() || data.type != wantedType)
            {
                Debug.LogError($"translation data mismatch, expecting key={this.GetTranslationKey()}, type={wantedType}.\nFound {this.GetType().Name} uid={uid}, data: key={data.key}, type={data.type}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The base does nothing; subclasses validate the item first and then copy its text into
        /// their own fields.
        /// </summary>
        public virtual void SetTranslationData(ProcedureTranslationItem translationData)
        {
        }

        /// <summary>
        /// The page supplies the step number stored in the item; the base element has nothing to
        /// translate and returns null.
        /// </summary>
        public virtual ProcedureTranslationItem GetTranslationData(ChecklistPage page)
        {
            return null;
        }

        /// <summary>
        /// Reflects over the executing assembly only, so element subclasses declared in other
        /// assemblies are not returned.
        /// </summary>
        public static Type[] GetDerivedTypes()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsSubclassOf(typeof(ChecklistElement))).ToArray();
        }
    }

    /// <summary>
    /// Kind of value a table input cell accepts; a cell's serialized default is NUMERIC.
    /// </summary>
    public enum CellInputType
    {
        NUMERIC,
        TEXT,
        DATE,
        TIME
    }


    /// <summary>
    /// Static picture on a page whose file name is translatable; the HTML report picks a localized
    /// or default-language copy from the two non-serialized fields.
    /// </summary>
    public class ImageElement : ChecklistElement
    {
        /// <summary>
        /// Serialized file name; after a translation is applied it holds the translated name.
        /// </summary>
        public string fileName;

        /// <summary>
        /// Not serialized: keeps the file name from before the first translation so a report can
        /// fall back to it.
        /// </summary>
        [XmlIgnore]
        public string defaultLanguageFileName;

        /// <summary>
        /// Not serialized: true means the image is looked up in the default-language assets folder
        /// rather than a language-specific one.
        /// </summary>
        [XmlIgnore]
        public bool useDefaultLanguageFolder = true;

        public ImageElement() { }

        public ImageElement(string fileName)
        {
            this.fileName = fileName;
        }

        public override void DebugLogElement()
        {
            Debug.Log("Deserializing ImageElement with filename: " + fileName);
        }

        public override bool RequireTranslation()
        {
            return true;
        }

        /// <summary>
        /// Once the item is validated, the first untranslated file name is kept as the fallback,
        /// and later calls leave it alone because it is no longer empty. Statuses DEFAULT and NONE
        /// keep the default-language folder; every other status switches to the language folder.
        /// </summary>
        public override void SetTranslationData(ProcedureTranslationItem data)
        {
            if (!ValidateTranslationData(data, ProcedureTranslatableElementType.CHECKLIST_IMAGE))
                return;

            if(string.IsNullOrEmpty(defaultLanguageFileName))
            {
                defaultLanguageFileName = this.fileName;
            }
            useDefaultLanguageFolder = data.status == ProcedureTranslationStatus.DEFAULT || data.status == ProcedureTranslationStatus.NONE;

            fileName = data.text;
        }

        /// <summary>
        /// Exports the current file name as a user-made image item tagged with the given page's uid
        /// as its step.
        /// </summary>
        public override ProcedureTranslationItem GetTranslationData(ChecklistPage page)
        {
            return new ProcedureTranslationItem
            {
                type = ProcedureTranslatableElementType.CHECKLIST_IMAGE,
                key = this.GetTranslationKey(),
                step = page.uid,
                text = fileName,
                status = ProcedureTranslationStatus.USER_MADE
            };
        }
    }

    /// <summary>
    /// Single-row table made of label cells followed by input cells and optional operator and
    /// supervisor columns, translated one label at a time through composite keys.
    /// </summary>
    public class TableElement : ChecklistElement
    {
        public List<string> labels;

        public List<ChecklistTableInput> inputs;

        /// <summary>
        /// Both flags are read without null checks in this class, so they must be present.
        /// </summary>
        public ChecklistTableFlag hasOperator;
        public ChecklistTableFlag hasSupervisor;

        public TableElement() { }

        public TableElement(List<string> labels, List<ChecklistTableInput> inputs, ChecklistTableFlag hasOperator, ChecklistTableFlag hasSupervisor)
        {
            this.labels = labels;
            this.inputs = inputs;
            this.hasOperator = hasOperator;
            this.hasSupervisor = hasSupervisor;
        }
     
        public override void DebugLogElement()
        {
            Debug.Log("Deserializing TableElement");
            if (labels != null)
            {
                Debug.Log("labels: " + labels.Count);
            }
            if(inputs != null)
            {
                Debug.Log("inputs: " + inputs.Count);
            }
            Debug.Log("has operator: " + hasOperator.enabled);
            Debug.Log("has supervisor: " + hasSupervisor.enabled);
        }

        // Get all keys for this element and subelements
        public override List<string> GetIds()
        {
            // Collects input keys in list order, then the operator and supervisor keys when
            // enabled; keys are not filtered for null or duplicates.
            var result = new List<string>();
            if(inputs != null)
            {
                result.AddRange(inputs.Select(x => x.key).ToList());
            }
            if (hasOperator.enabled)
            {
                result.Add(hasOperator.key);
            }
            if (hasSupervisor.enabled)
            {
                result.Add(hasSupervisor.key);
            }
            return result;
        }

        /// <summary>
        /// Same order as GetIds but skips optional inputs and an optional supervisor.
        /// </summary>
        public override List<string> GetRequiredIds()
        {
            var result = new List<string>();
            if (inputs != null)
            {
                foreach(var x in inputs)
                {
                    if(!x.optional)
                    {
                        result.Add(x.key);
                    }
                }
            }
            // Operator is always required
            if (hasOperator.enabled)
            {
                // The operator flag's own optional field is never consulted.
                result.Add(hasOperator.key);
            }
            if (hasSupervisor.enabled && !hasSupervisor.optional)
            {
                result.Add(hasSupervisor.key);
            }
            return result;
        }

        public override bool RequireTranslation()
        {
            return true;
        }

        /// <summary>
        /// Parses a "uid:subId" key and accepts it only when the uid matches this table and the
        /// type matches, returning the sub-index as a label position; e.g. key "5:1" on uid 5
        /// yields subId 1.
        /// </summary>
        bool ValidateCompositeTranslationData(ProcedureTranslationItem data, ProcedureTranslatableElementType wantedType, out int subId)
        {
            int keyUid = -1;
            subId = -1;
            if(!TranslationKeyToUid(data.key, out keyUid, out subId))
            {
                Debug.LogError($"translation data mismatch, expecting key={this.GetTranslationKey()}:<subId>, type={wantedType}.\nFound {this.GetType().Name} uid={uid}, data: key={data.key}, type={data.type}");
                return false;
            }

            if(keyUid != uid || data.type != wantedType)
            {
                Debug.LogError($"translation data mismatch, expecting key={this.GetTranslationKey()}:<subId>, type={wantedType}.\nFound {this.GetType().Name} uid={uid}, data: key={data.key}, type={data.type}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces one label by index; an index outside the labels list is ignored silently.
        /// </summary>
        public override void SetTranslationData(ProcedureTranslationItem data)
        {
            if (!ValidateCompositeTranslationData(data, ProcedureTranslatableElementType.CHECKLIST_TEXT, out var label))
                return;

            if (label < 0 || label >= labels.Count)
                return;

            labels[label] = data.text;
        }


        /// <summary>
        /// Produces one text item per non-empty label. Skipped labels still consume their index, so
        /// labels ["A", "", "C"] on uid 4 give keys "4:0" and "4:2", which SetTranslationData maps
        /// back to the same positions.
        /// </summary>
        public List<ProcedureTranslationItem> GetCompositeTranslationDatas(ChecklistPage page)
        {
            var result = new List<ProcedureTranslationItem>();

            for (int i = 0; i < labels.Count; ++i)
            {
                if (string.IsNullOrEmpty(labels[i]))
                    continue;

                result.Add(new ProcedureTranslationItem
                {
                    type = ProcedureTranslatableElementType.CHECKLIST_TEXT,
                    key = GetCompositeTranslationKey(i),
                    step = page.uid,
                    text = labels[i],
                    status = ProcedureTranslationStatus.USER_MADE
                });
            }

            return result;
        }
    }

    /// <summary>
    /// One input column of a TableElement; min and max stay null when absent, and DefaultValue lets
    /// XmlSerializer omit them and optional when they equal the default.
    /// </summary>
    public class ChecklistTableInput
    {
        public string key;

        /// <summary>
        /// Compared as an exact string in the HTML report, which range-checks only the value
        /// "Numeric".
        /// </summary>
        public string inputType; // Numeric, Text, Image, Date, Time, etc.

        [DefaultValue(null)]
        public float? min;

        [DefaultValue(null)]
        public float? max;

        [System.ComponentModel.DefaultValue(false)]
        public bool optional;
    }

    /// <summary>
    /// Per-table switch for an operator or supervisor column, with the key its entry is stored
    /// under.
    /// </summary>
    public class ChecklistTableFlag
    {
        public string key;

        public bool enabled;

        [System.ComponentModel.DefaultValue(false)]
        public bool optional;
    }

    /// <summary>
    /// Cell of a TableRowElement; cells with a null or empty key are left out of both id lists.
    /// </summary>
    public abstract class ChecklistTableCell
    {
        [DefaultValue(null)]
        public string key;

        [System.ComponentModel.DefaultValue(false)]
        public bool optional;

        public abstract void DebugLogCell();

        public virtual string GetTextToTranslate()
        {
            return null;
        }

        public virtual void SetTranslation(string newText)
        {
        }

        /// <summary>
        /// True only for cells whose text to translate is non-empty; of the cells here only labels
        /// override that text.
        /// </summary>
        public bool RequireTranslation()
        {
            return !string.IsNullOrEmpty(GetTextToTranslate());
        }

        /// <summary>
        /// The same assembly-only reflection as the element version, applied to cell subclasses.
        /// </summary>
        public static Type[] GetDerivedTypes()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsSubclassOf(typeof(ChecklistTableCell))).ToArray();
        }
    }

    /// <summary>
    /// Static text cell whose text is the only cell content that takes part in translation.
    /// </summary>
    public class ChecklistTableCell_Label : ChecklistTableCell
    {
        public string text;

        public override string GetTextToTranslate()
        {
            return text;
        }

        public override void SetTranslation(string newText)
        {
            this.text = newText;
        }

        public override void DebugLogCell()
        {
            Debug.Log("Cell Label: " + text);
        }
    }

    public class ChecklistTableCell_Input : ChecklistTableCell
    {
        /// <summary>
        /// hasMin and hasMax gate whether min and max apply, because both bounds default to 0 and a
        /// 0 bound would otherwise look like no bound.
        /// </summary>
        [DefaultValue(CellInputType.NUMERIC)]
        public CellInputType inputType;

        [DefaultValue(false)]
        public bool hasMin;

        [DefaultValue(0)]
        public float min;

        [DefaultValue(false)]
        public bool hasMax;

        [DefaultValue(0)]
        public float max;

        public override void DebugLogCell()
        {
            Debug.Log($"Cell Input: key={this.key}, optional={this.optional}, type={this.inputType}, min={(hasMin ? min.ToString(): "none")}, max={(hasMax ? max.ToString() : "none")}");
        }
    }

    public class ChecklistTableCell_User : ChecklistTableCell
    {
        [DefaultValue(false)]
        public bool supervisor;

        public override void DebugLogCell()
        {
            Debug.Log($"Cell Input: key={this.key}, optional={this.optional}, supervisor={this.supervisor}");
        }
    }

    // "SubChecker" in Dorlenia
    public class TableRowElement : ChecklistElement
    {
        /// <summary>
        /// All cells are written under one element name, so their subclasses are told apart by the
        /// serializer's type information. The list starts empty so the loops below need no null
        /// check.
        /// </summary>
        [XmlArray("cells")]
        [XmlArrayItem("ChecklistTableCell")]
        public List<ChecklistTableCell> cells = new List<ChecklistTableCell>();

        public TableRowElement() { }

        public override void DebugLogElement()
        {
            Debug.Log($"Deserializing TableRowElement cell num={this.cells.Count}");
            foreach (var el in cells)
            {
                el.DebugLogCell();
            }
        }

        // Get all keys for this element and subelements
        public override List<string> GetIds()
        {
            // Keys of all cells that have one, in cell order.
            var result = new List<string>();
            foreach (var x in this.cells)
            {
                if (!string.IsNullOrEmpty(x.key))
                {
                    result.Add(x.key);
                }
            }
            return result;
        }

        public override List<string> GetRequiredIds()
        {
            // Keyed cells that are not optional.
            var result = new List<string>();
            foreach (var x in this.cells)
            {
                if (!string.IsNullOrEmpty(x.key) && !x.optional)
                {
                    result.Add(x.key);
                }
            }
            return result;
        }

        public override bool RequireTranslation()
        {
            // The row needs translation only if at least one cell has non-empty text, which also
            // decides whether GetTranslationKey returns the uid or null.
            return cells.Any(c => c.RequireTranslation());
        }

        /// <summary>
        /// Same check as in TableElement, here returning the sub-index as a cell position.
        /// </summary>
        bool ValidateCompositeTranslationData(ProcedureTranslationItem data, ProcedureTranslatableElementType wantedType, out int subId)
        {
            int keyUid = -1;
            subId = -1;
            if(!TranslationKeyToUid(data.key, out keyUid, out subId))
            {
                Debug.LogError($"translation data mismatch, expecting key={this.GetTranslationKey()}:<subId>, type={wantedType}.\nFound {this.GetType().Name} uid={uid}, data: key={data.key}, type={data.type}");
                return false;
            }

            if(keyUid != uid || data.type != wantedType)
            {
                Debug.LogError($"translation data mismatch, expecting key={this.GetTranslationKey()}:<subId>, type={wantedType}.\nFound {this.GetType().Name} uid={uid}, data: key={data.key}, type={data.type}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Routes the text to the cell at the parsed index; out-of-range indices are dropped, and
        /// non-label cells ignore it through the base SetTranslation.
        /// </summary>
        public override void SetTranslationData(ProcedureTranslationItem data)
        {
            if (!ValidateCompositeTranslationData(data, ProcedureTranslatableElementType.CHECKLIST_TEXT, out var cellIndex))
                return;

            if (cellIndex < 0 || cellIndex >= cells.Count)
                return;

            cells[cellIndex].SetTranslation(data.text);
        }


        /// <summary>
        /// One item per cell with text, keyed by the cell's position: cells [label "Temp", input,
        /// label "OK"] on uid 9 give keys "9:0" and "9:2".
        /// </summary>
        public List<ProcedureTranslationItem> GetCompositeTranslationDatas(ChecklistPage page)
        {
            var result = new List<ProcedureTranslationItem>();

            for (int i = 0; i < cells.Count; ++i)
            {
                var cell = this.cells[i];
                if (string.IsNullOrEmpty(cell.GetTextToTranslate()))
                    continue;

                result.Add(new ProcedureTranslationItem
                {
                    type = ProcedureTranslatableElementType.CHECKLIST_TEXT,
                    key = GetCompositeTranslationKey(i),
                    step = page.uid,
                    text = cell.GetTextToTranslate(),
                    status = ProcedureTranslationStatus.USER_MADE
                });
            }

            return result;
        }
    }
}
