/*
 * Renders a checklist run as a standalone HTML report and writes it to the session's local HTML
 * path. Results are first flattened into a dictionary keyed by input key. Pages are then walked in
 * order, and each element is matched by exact runtime type and turned into markup by small static
 * helpers. A footer adds the supervisor signature and, for aborted runs, the interruption reason.
 * Image and file links are relative paths resolved from the HTML file's own folder, and elements
 * of any other type, including subclasses of the handled ones, add nothing.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using Dorlenia;

namespace Dalvatro
{
    public static class ChecklistToHTML
    {
        // Could always end up being just a Dictionary<string, string>, but this is more explicit and can be extended if needed
        public struct InputCell
        {
            public string content;
            /// <summary>
            /// False draws the cell with a red border instead of a black one.
            /// </summary>
            public bool isValid;

            public InputCell(string content, bool isValid = true)
            {
                this.content = content;
                this.isValid = isValid;
            }
        }

        /// <summary>
        /// Takes results from checklistPlayer.checklistResult and layout from
        /// checklistPlayer.checklist; the output replaces any report already at the same path.
        /// </summary>
        public static void GenerateHTML(ProcedureInfo procedureInfo, ChecklistPlayer checklistPlayer, string sessionGuid, string language)
        {
            ProcedureChecklistResult checklistResult = checklistPlayer.checklistResult;

            var stepChecklistResults = new Dictionary<string, string>();
            // Entries with an empty key are dropped; for a repeated key the later value wins.
            foreach (var keyValue in checklistResult.stepChecklistResults)
            {
                if (string.IsNullOrEmpty(keyValue.key))
                    continue;

                stepChecklistResults[keyValue.key] = keyValue.value;
            }

            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html><html><head>");
            sb.AppendLine($"<title>{TextManager.Translate("CHECKLIST_HTML_CHECKLIST_RESULTS")}</title>");
            sb.AppendLine("<style>");
            sb.AppendLine("table { width: 100%;border-collapse: collapse; margin: 0; }");
            sb.AppendLine("th, td { border: 1px solid black; padding: 8px; text-align: left; }");
            sb.AppendLine("th { background-color: #f2f2f2; }");
            sb.AppendLine("#version { display:flex;justify-content:space-between; }");
            sb.AppendLine("</style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            // Generation time in local time, shown next to the document version.
            var currentDateTime = System.DateTime.Now;
            var formattedDateTime = currentDateTime.ToString("dd/MM/yyyy HH:mm:ss");
            sb.AppendLine("<div id =\"version\">");
            // The header shows the procedure's checklistVersion, while the file path below is
            // built from the player's checklistVersion.
            sb.AppendLine($"<p>{TextManager.Translate("CHECKLIST_HTML_DOC_VERSION", procedureInfo.checklistVersion)}</p>");
            sb.AppendLine($"<p>{formattedDateTime}</p>");
            sb.AppendLine("</div>");
            // 1-based page counter used both as the div id and in the step heading.
            var stepValue = 0;
            foreach (var page in checklistPlayer.checklist.pages)
            {
                stepValue++;
                sb.AppendLine($"<div id={stepValue}>");
                sb.AppendLine($"<h1>{TextManager.Translate("CHECKLIST_HTML_STEP_PAGE", stepValue)}</h1>");
                foreach (var element in page.elements)
                {
                    // Exact type checks mean a subclass of any handled type matches none of the
                    // branches.
                    if (element.GetType() == typeof(TableElement))
                    {
                        TableElement tableElement = (TableElement)element;
                        List<InputCell> htmlRow = new List<InputCell>();
                        // Row order is labels, then inputs, then operator, then supervisor, giving
                        // the table its column order.
                        foreach (string label in tableElement.labels)
                        {
                            htmlRow.Add(new InputCell(label));
                        }
                        foreach (ChecklistTableInput input in tableElement.inputs)
                        {
                            // An input with no key or no recorded value shows as an empty cell
                            // that still counts as valid.
                            var htmlCell = new InputCell("");
                            if (!string.IsNullOrEmpty(input.key) && stepChecklistResults.TryGetValue(input.key, out var content))
                            {
                                bool isValid = true;
                                // For now doesn't do anything for non numeric values, since no min/max are specified for them
                                if (input.inputType == "Numeric")
                                {
                                    // Parsed with the current culture; e.g. with min 2 and max 5 a
                                    // value of "7" fails the max check and marks the cell invalid,
                                    // while a missing bound is skipped.
                                    if (float.TryParse(content, out var value))
                                    {
                                        if (input.min.HasValue && value < input.min.GetValueOrDefault())
                                        {
                                            isValid = false;
                                        }
                                        if (input.max.HasValue && value > input.max.GetValueOrDefault())
                                        {
                                            isValid = false;
                                        }
                                    }
                                    // Shouldn't really be possible, since numeric values have a potential regex to respect and need a value in that case
                                    else
                                    {
                                        // A numeric input whose text does not parse is also marked
                                        // invalid.
                                        isValid = false;
                                    }
                                }
                                // The stored value is HTML-encoded before it is placed in the
                                // table.
                                htmlCell = new InputCell(WebUtility.HtmlEncode(content), isValid);
                            }
                            htmlRow.Add(htmlCell);
                        }
                        // Operator and supervisor columns appear only when enabled and are never
                        // range-checked.
                        if (tableElement.hasOperator.enabled)
                        {
                            var htmlCell = new InputCell("");
                            if (!string.IsNullOrEmpty(tableElement.hasOperator.key) && stepChecklistResults.TryGetValue(tableElement.hasOperator.key, out var content))
                            {
                                htmlCell = new InputCell(WebUtility.HtmlEncode(content));
                            }
                            htmlRow.Add(htmlCell);
                        }
                        if (tableElement.hasSupervisor.enabled)
                        {
                            var htmlCell = new InputCell("");
                            if (!string.IsNullOrEmpty(tableElement.hasSupervisor.key) && stepChecklistResults.TryGetValue(tableElement.hasSupervisor.key, out var content))
                            {
                                htmlCell = new InputCell(WebUtility.HtmlEncode(content));
                            }
                            htmlRow.Add(htmlCell);
                        }
                        sb.AppendLine(CreateTableFormat(htmlRow.ToArray()));
                    }
                    else if (element.GetType() == typeof(ImageElement))
                    {
                        ImageElement imageElement = (ImageElement)element;
                        if (!string.IsNullOrEmpty(imageElement.fileName))
                        {
                            // Images marked useDefaultLanguageFolder resolve in the
                            // default-language template folder, others in the folder for the given
                            // language.
                            string path = GetLocalTemplateAssetsFolderPath(imageElement.useDefaultLanguageFolder ? null : language) + "/" + imageElement.fileName;
                            // With no language the path is used as is, without an existence check.
                            if (string.IsNullOrEmpty(language))
                            {
                                sb.AppendLine(CreateImageFromPath(path));
                            }
                            else if (File.Exists(Path.Combine(Path.GetDirectoryName(ChecklistManager.GetLocalHtmlFilePath(procedureInfo, checklistPlayer.checklistVersion, sessionGuid)), path)))
                            {
                                // Used only when the relative path, resolved from the HTML file's
                                // folder, exists on disk.
                                sb.AppendLine(CreateImageFromPath(path));
                            }
                            else
                            {
                                // Otherwise falls back to the pre-translation file name in the
                                // default-language folder.
                                string defaultPath = GetLocalTemplateAssetsFolderPath() + "/" + imageElement.defaultLanguageFileName;
                                sb.AppendLine(CreateImageFromPath(defaultPath));
                            }
                        }
                    }
                    else if (element.GetType() == typeof(TextElement))
                    {
                        TextElement tableElement = (TextElement)element;
                        sb.AppendLine(CreateSimpleText(tableElement.content));
                    }
                    else if (element.GetType() == typeof(TextBoxElement))
                    {
                        TextBoxElement tableElement = (TextBoxElement)element;
                        string inputText = "";
                        // The typed text goes through CreateInputFieldArea, which encodes it;
                        // missing input shows an empty box.
                        if (!string.IsNullOrEmpty(tableElement.key) && stepChecklistResults.TryGetValue(tableElement.key, out var content))
                        {
                            inputText = content;
                        }
                        sb.AppendLine(CreateInputFieldArea(inputText));
                    }
                    else if (element.GetType() == typeof(UploadImageElement))
                    {
                        UploadImageElement tableElement = (UploadImageElement)element;
                        // A missing entry and an empty stored file name both show the not-attached
                        // notice followed by a spacer.
                        if (!string.IsNullOrEmpty(tableElement.key) && stepChecklistResults.TryGetValue(tableElement.key, out var content))
                        {
                            // Uploaded images are referenced in the assets folder beside the HTML
                            // file, not in the template folder.
                            string imagePath = GetLocalHtmlAssetsFolderPath() + "/" + content;
                            if (!string.IsNullOrEmpty(content))
                            {
                                sb.AppendLine(CreateImageFromPath(imagePath));
                            }
                            else
                            {
                                sb.AppendLine(CreateSimpleText(TextManager.Translate("CHECKLIST_HTML_IMAGE_NOT_ATTACHED")));
                                sb.AppendLine(CreateSpacer());
                            }
                        }
                        else
                        {
                            sb.AppendLine(CreateSimpleText(TextManager.Translate("CHECKLIST_HTML_IMAGE_NOT_ATTACHED")));
                            sb.AppendLine(CreateSpacer());
                        }
                    }
                    else if (element.GetType() == typeof(UploadFileElement))
                    {
                        UploadFileElement tableElement = (UploadFileElement)element;
                        if (!string.IsNullOrEmpty(tableElement.key) && stepChecklistResults.TryGetValue(tableElement.key, out var content))
                        {
                            string assetFolder = GetLocalHtmlAssetsFolderPath();
                            if (!string.IsNullOrEmpty(content))
                            {
                                // The stored value serves both as the link target inside the
                                // assets folder and as the visible file name.
                                sb.AppendLine(CreatePDF($"{assetFolder}/{content}", content));
                            }
                            else
                            {
                                sb.AppendLine(CreateSimpleText(TextManager.Translate("CHECKLIST_HTML_PDF_NOT_ATTACHED")));
                            }
                            // Unlike the image branch, a spacer follows the link as well as the
                            // notice.
                            sb.AppendLine(CreateSpacer());
                        }
                        else
                        {
                            sb.AppendLine(CreateSimpleText(TextManager.Translate("CHECKLIST_HTML_PDF_NOT_ATTACHED")));
                            sb.AppendLine(CreateSpacer());
                        }
                    }
                }
                sb.AppendLine("</div>");
            }
            // The signature is encoded before being inserted into the translated sentence.
            if (!string.IsNullOrEmpty(checklistResult.supervisorSignature))
            {
                sb.AppendLine(CreateSimpleText(TextManager.Translate("CHECKLIST_HTML_SUPERVISOR_SIGNATURE", WebUtility.HtmlEncode(checklistResult.supervisorSignature))));
            }
            // Only an aborted run gets the interruption heading and its reason.
            if (checklistResult.status.Equals(ExecutionStatus.aborted))
            {
                sb.AppendLine($"<h1>{TextManager.Translate("CHECKLIST_HTML_PROCEDURE_INTERRUPTED")}</h1>");
                sb.AppendLine(CreateSimpleText(TextManager.Translate("CHECKLIST_HTML_PROCEDURE_INTERRUPTED_REASON")));
                sb.AppendLine(CreateInputFieldArea(checklistResult.interruptionReason));
            }
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            string completeFilePath = ChecklistManager.GetLocalHtmlFilePath(procedureInfo, checklistPlayer.checklistVersion, sessionGuid);
            // Creates the report folder if needed; File.WriteAllText then replaces any existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(completeFilePath));
            File.WriteAllText(completeFilePath, sb.ToString());
        }
        /// <summary>
        /// Lays out one row of fixed 180-pixel columns (1080 / 6) in a wrapper as wide as all of
        /// them, so four cells give 720 px. The row sits in the table header, and null content
        /// renders empty.
        /// </summary>
        static string CreateTableFormat(InputCell[] row)
        {
            // Create HTML table (fixedColsWidth)
            StringBuilder sb = new StringBuilder();
            int cellWidth = 1080 / 6;
            sb.AppendLine($"<div style=\"width: {cellWidth * row.Length}px;\">");
            sb.AppendLine("<table style=\"border-collapse: collapse; width: 100%; border-spacing: 0; table-layout: fixed;\">");
            // Table header
            sb.AppendLine("<thead>");
            sb.AppendLine("<tr>");
            foreach (var inputCell in row)
            {
                sb.AppendLine($"<td style=\"{(inputCell.isValid ? "border: 1px solid black;" : "border: 2px solid red;")} text-align: center; width: {cellWidth}px;\">");
                sb.AppendLine(inputCell.content ?? "");
                sb.AppendLine("</td>");
            }
            sb.AppendLine("</tr>");
            sb.AppendLine("</thead>");
            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Encodes the path for the src attribute and uses its file name as alt text.
        /// </summary>
        static string CreateImageFromPath(string imagePath)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"<img src=\"{WebUtility.HtmlEncode(imagePath)}\" alt=\"{WebUtility.HtmlEncode(Path.GetFileName(imagePath))}\">");
            return sb.ToString();
        }

        /// <summary>
        /// The link opens in a new tab; the file name is encoded before it is inserted into the
        /// translated label.
        /// </summary>
        static string CreatePDF(string pdfURL, string fileName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"<a href=\"{WebUtility.HtmlEncode(pdfURL)}\" target=\"_blank\">{TextManager.Translate("CHECKLIST_HTML_GO_TO_PDF_FILE",WebUtility.HtmlEncode(fileName))}</a><br>");
            return sb.ToString();
        }

        /// <summary>
        /// Encodes the content and wraps it in pre so line breaks and spacing are kept.
        /// </summary>
        static string CreateInputFieldArea(string content)
        {
            StringBuilder sb = new StringBuilder();
            // Create HTML input field
            sb.AppendLine("<table style=\"margin: 20px auto 20px;\">");
            sb.AppendLine("<thead>");
            sb.AppendLine("<tr>");
            sb.AppendLine($"<td><pre>\n{WebUtility.HtmlEncode(content)}\n</pre></td>");
            sb.AppendLine("</thead>");
            sb.AppendLine("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes content inside a paragraph with no encoding of its own.
        /// </summary>
        static string CreateSimpleText(string content)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<p>");
            sb.AppendLine(content);
            sb.AppendLine("</p>");
            return sb.ToString();
        }

        /// <summary>
        /// Fixed 20-pixel vertical gap between blocks.
        /// </summary>
        static string CreateSpacer()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<div style=\"height: 20px;\"></div> <!-- Vertical space -->\n</div>\n");
            return sb.ToString();
        }

        /// <summary>
        /// Relative to the HTML file: up two folders into the template folder, then the localized
        /// assets folder; callers pass null for the default-language folder.
        /// </summary>
        static string GetLocalTemplateAssetsFolderPath(string language = null)
        {
            return $"../../{ChecklistManager.templateFolderName}/{ChecklistManager.GetLocalizedAssetsFolderName(language)}";
        }

        /// <summary>
        /// Assets folder name alone, so it resolves beside the HTML file.
        /// </summary>
        static string GetLocalHtmlAssetsFolderPath()
        {
            return $"{ChecklistManager.GetLocalizedAssetsFolderName()}";
        }
    }
}
