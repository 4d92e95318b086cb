/*
 * Builds a Word document from a header, optional notes and a task list through Office interop,
 * saves it as a .docx beside a temporary file name, and leaves Word open on it. Tasks are first
 * split by their Completed flag, keeping input order within each group. Each section is appended
 * by taking a range just before the document's final paragraph mark and setting its font. Text and
 * paragraph breaks are then inserted into that range, so sections must run in this order and each
 * re-reads Content.End. Incomplete tasks are always written as a bulleted list; completed ones get
 * their own heading and list only when includeCompleted is true.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using System.Reflection;

namespace TasksAndProjectsOutlookAddin
{
    public class ExportUtil
    {
        public static void ExportToWord(string header, string notes, IList<Task> tasks, bool includeCompleted)
        {
            List<Task> incompleteTasks = new List<Task>();
            List<Task> completeTasks = new List<Task>();

            foreach (Task t in tasks)
            {
                if (t.Completed)
                {
                    completeTasks.Add(t);
                }
                else
                {
                    incompleteTasks.Add(t);
                }
            }

            // Missing.Value is passed by ref for every optional COM argument that should keep
            // Word's default.
            object missing = Missing.Value;
            object start = null;
            object end = null;

            // Create Microsoft Word Objects
            Application oWord = new Application();
            Document oDoc = oWord.Documents.Add(ref missing, ref missing, ref missing, ref missing);

            start = 0;
            // The first range is anchored at position 0 of the new, empty document, so the header
            // lands at its very start.
            Range rngCurr = oDoc.Range(ref start, ref missing);

            #region Header
            rngCurr.Font.Name = "Calibri";
            rngCurr.Font.Size = 20;
            rngCurr.Font.Bold = 1;
            rngCurr.Font.Italic = 0;
            rngCurr.Font.Underline = WdUnderline.wdUnderlineSingle;
            // InsertAfter extends the range over the inserted text, so the formatting set just
            // above applies to the header.
            rngCurr.InsertAfter(header);
            rngCurr.InsertParagraphAfter();
            #endregion

            #region Notes
            // notes
            if (!string.IsNullOrEmpty(notes))
            {
                // End - 1 lands before the document's final paragraph mark, inside the empty
                // paragraph the previous InsertParagraphAfter left. For example, a five-character
                // header gives the header, its mark and the final mark, so End is 7 and the new
                // range starts at 6.
                end = oDoc.Content.End - 1;
                rngCurr = oDoc.Range(ref end, ref missing);

                rngCurr.Font.Name = "Calibri";
                rngCurr.Font.Size = 11;
                rngCurr.Font.Bold = 0;
                rngCurr.Font.Italic = 1;
                rngCurr.Font.Underline = WdUnderline.wdUnderlineNone;
                rngCurr.InsertAfter(notes);
                rngCurr.InsertParagraphAfter();
            }
            #endregion

            // add incomplete tasks to document
            end = oDoc.Content.End - 1;
            rngCurr = oDoc.Range(ref end, ref missing);

            rngCurr.Font.Name = "Calibri";
            rngCurr.Font.Size = 11;
            rngCurr.Font.Bold = 0;
            rngCurr.Font.Italic = 0;
            rngCurr.Font.Underline = WdUnderline.wdUnderlineNone;

            // Each name extends rngCurr, so after the loop the range spans every incomplete task's
            // paragraph.
            foreach (Task t in incompleteTasks)
            {
                rngCurr.InsertAfter(t.Name);
                rngCurr.InsertParagraphAfter();
            }

            // Bullets are applied to the whole extended range, making each task paragraph one list
            // item.
            rngCurr.ListFormat.ApplyBulletDefault(ref missing);

            // completed tasks
            if (includeCompleted)
            {
                end = oDoc.Content.End - 1;
                rngCurr = oDoc.Range(ref end, ref missing);

                rngCurr.Font.Name = "Calibri";
                rngCurr.Font.Size = 14;
                rngCurr.Font.Bold = 1;
                rngCurr.Font.Italic = 0;
                rngCurr.Font.Underline = WdUnderline.wdUnderlineSingle;

                rngCurr.InsertAfter("Completed Tasks");
                rngCurr.InsertParagraphAfter();

                // A fresh range after the heading keeps the bullet formatting below from reaching
                // the "Completed Tasks" line.
                end = oDoc.Content.End - 1;
                rngCurr = oDoc.Range(ref end, ref missing);

                rngCurr.Font.Name = "Calibri";
                rngCurr.Font.Size = 11;
                rngCurr.Font.Bold = 0;
                rngCurr.Font.Italic = 0;
                rngCurr.Font.Underline = WdUnderline.wdUnderlineNone;

                foreach (Task t in completeTasks)
                {
                    rngCurr.InsertAfter(t.Name);
                    rngCurr.InsertParagraphAfter();
                }

                rngCurr.ListFormat.ApplyBulletDefault(ref missing);
            }

            // Save the document.
            // GetTempFileName reserves a unique name by creating an empty file, removed once the
            // document is saved beside it.
            string tempFileName = System.IO.Path.GetTempFileName();
            // The .docx extension is appended to the full temporary path, giving a distinct file
            // next to the reserved one.
            object saveAs = String.Format("{0}.docx", tempFileName);
            oDoc.SaveAs(ref saveAs, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing);
            System.IO.File.Delete(tempFileName);

            // The document is neither closed nor the application quit; Word is shown and activated
            // for the user to continue with it.
            oWord.Visible = true;
            oWord.Activate();
        }
    }
}
