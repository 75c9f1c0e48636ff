/*
 * Builds one Word badge document per employee from a shared template by copying the whole template
 * into a fresh document for each employee, swapping placeholder tokens for company and employee
 * data, and saving it under the employee's name. DipendentiTesserinoRun owns the flow and raises
 * start, per-employee and end events for progress reporting. ReplaceTemplateText does each
 * find-and-replace through the Word application held in objWord. That field is set at the start of
 * a run and disposed at its end, so the replacement helper only works while a run is in progress.
 */
using System;
using System.Windows.Forms;
using FunzioniComuni;
using Microsoft.VisualBasic;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi;
using Configurazioni.ClassConstants;
using System.Drawing;
using System.Collections.Generic;
using Configurazioni;

namespace WordExport
{
    public enum constExportFormat
    {
        Word,
        Pdf
    }

    public enum constExportTemplate
    {
        EstrattoConto = 0,
        Certificazioni = 1,
        AttoNotorieta = 2,
        DipendentiTesserino = 3
    }

    /// <summary>
    /// Drives Word through NetOffice. Progress is reported only through the three events, and
    /// errors raised inside a run are shown to the user rather than thrown to the caller.
    /// </summary>
    public class ExportToWord
    {
        /// <summary>
        /// Raised once before any work, with the number of IDs requested, including IDs that are
        /// later skipped.
        /// </summary>
        public delegate void IniziaElaborazioneEventHandler(int MaxRecord);
        public event IniziaElaborazioneEventHandler IniziaElaborazione;

        /// <summary>
        /// Raised once per requested ID with the employee's full name, before the code checks
        /// whether that employee is processed.
        /// </summary>
        public delegate void ContinuaElaborazioneEventHandler(string ExecuteRecord);
        public event ContinuaElaborazioneEventHandler ContinuaElaborazione;

        /// <summary>
        /// Raised from the finally block, so listeners get it on both success and failure.
        /// </summary>
        public delegate void ElaborazioneTerminataEventHandler();
        public event ElaborazioneTerminataEventHandler ElaborazioneTerminata;






        private ConfigurazioniSoftware _ConfigurazioniSoftware;
        /// <summary>
        /// Supplies the filename cleaning used when naming each saved document.
        /// </summary>
        private readonly GestioneFiles FunzioniFiles;

        public ExportToWord()
        {
            FunzioniFiles = new GestioneFiles();
            ImportiFormat = "#,##0";
            _ExportFormat = constExportFormat.Word;
        }

        public ConfigurazioniSoftware ConfigurazioniSoftware
        {
            get
            {
                return _ConfigurazioniSoftware;
            }

            set
            {
                _ConfigurazioniSoftware = value;
            }
        }

        private string ImportiFormat;
        private constExportFormat _ExportFormat;

        public constExportFormat ExportFormat
        {
            get { return _ExportFormat; }
            set { _ExportFormat = value; }
        }

        /// <summary>
        /// Shared between the run and ReplaceTemplateText; replacements act on this instance's
        /// current Selection.
        /// </summary>
        private NetOffice.WordApi.Application objWord;



        /// <summary>
        /// SavingPath is joined to the file name with no separator added, so it must already end
        /// with one. Employees whose Codice is not positive are skipped and produce no file.
        /// </summary>
        public void DipendentiTesserinoRun(List<int> IDDipendenti, string SavingPath)
        {
            Configurazioni.Dipendenti ConfigDipendenti = new Configurazioni.Dipendenti();
            ConfigDipendenti.ConfigurazioniSoftware = ConfigurazioniSoftware;

            IniziaElaborazione?.Invoke(IDDipendenti.Count);

            // Word is quit at the end of each run, so each run starts its own
            objWord = new NetOffice.WordApi.Application();
            try
            {
                NetOffice.WordApi.Document objDoc;
                NetOffice.WordApi.Document SaveDoc;
                // The template stays open for the whole loop as the copy source, and is closed
                // only after every employee is done.
                objDoc = objWord.Documents.Open(ConfigurazioniSoftware.PercorsoFilesDoc + ConfigurazioniSoftware.CurrentOptions.DipendentiTesserino_Template);

                foreach (int IDDipendente in IDDipendenti)
                {

                    DipendenteClass Dipendente = ConfigDipendenti.GetDipendente_ByID(IDDipendente);


                    ContinuaElaborazione?.Invoke(Dipendente.NomeCompleto);

                    // A Codice of zero or less is treated as no valid employee: the progress event
                    // has already fired, but nothing is built or saved.
                    if (Dipendente.Codice > 0)
                    {

                        // Each employee gets a new document, and the template's full content is
                        // pasted into it through the clipboard. The template itself is never
                        // edited.
                        SaveDoc = objWord.Documents.Add();
                        objDoc.Activate();
                        objWord.Selection.WholeStory();
                        objWord.Selection.Copy();


                        // Activating the new document before pasting makes objWord.Selection point
                        // into it, which the following ReplaceTemplateText call depends on.
                        SaveDoc.Activate();
                        objWord.Selection.PasteAndFormat(WdRecoveryType.wdPasteDefault);



                        // Body-text tokens; each Key is matched literally and without regard to
                        // case, and replaced with its Descrizione.
                        List<GenericListClass> GenericList = new List<GenericListClass>();
                        GenericListClass objGenericList = new GenericListClass();

                        objGenericList.Key = "<<Dipendente_Nome>>";
                        objGenericList.Descrizione = Dipendente.NomeCompleto;
                        GenericList.Add(objGenericList);



                        objGenericList = new GenericListClass();
                        objGenericList.Key = "<<Societa_RagioneSociale>>";
                        objGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.RagioneSociale;
                        GenericList.Add(objGenericList);

                        objGenericList = new GenericListClass();
                        objGenericList.Key = "<<Societa_RagioneSociale>>";
                        objGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.RagioneSociale;
                        GenericList.Add(objGenericList);


                        objGenericList = new GenericListClass();
                        objGenericList.Key = "<<Data_Oggi>>";
                        objGenericList.Descrizione = DateAndTime.Now.Date.ToShortDateString();
                        GenericList.Add(objGenericList);

                        objGenericList = new GenericListClass();
                        objGenericList.Key = "<<Societa_Indirizzo>>";
                        objGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.Indirizzo;
                        GenericList.Add(objGenericList);

                        objGenericList = new GenericListClass();
                        objGenericList.Key = "<<Societa_Citta>>";
                        // Formats the town line as postcode, town and province in brackets, for
                        // example "00100 Roma (RM)".
                        objGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.CAP + " " + ConfigurazioniSoftware.CurrentUser.Citta + " (" + ConfigurazioniSoftware.CurrentUser.Provincia + ")";
                        GenericList.Add(objGenericList);


                        ReplaceTemplateText(GenericList);


                        // Moves the selection before the shape pass so the body search does not
                        // leave it on the replaced text.
                        objWord.Selection.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToPrevious, 0);



                        // Text in floating shapes is searched separately: each shape is selected
                        // first, and then the shape-specific token list is applied to that
                        // selection.
                        if (objWord.ActiveDocument.Shapes.Count > 0)
                        {

                            foreach (NetOffice.WordApi.Shape item in objWord.ActiveDocument.Shapes)
                            {
                                item.Select();

                                List<GenericListClass> ShapeGenericList = new List<GenericListClass>();
                                GenericListClass objShapeGenericList = new GenericListClass();


                                objShapeGenericList.Key = "<<Societa_RagioneSociale>>";
                                objShapeGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.RagioneSociale;
                                ShapeGenericList.Add(objShapeGenericList);

                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Societa_Indirizzo>>";
                                objShapeGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.Indirizzo;
                                ShapeGenericList.Add(objShapeGenericList);

                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Societa_Citta>>";
                                objShapeGenericList.Descrizione = ConfigurazioniSoftware.CurrentUser.CAP + " " + ConfigurazioniSoftware.CurrentUser.Citta + " (" + ConfigurazioniSoftware.CurrentUser.Provincia + ")";
                                ShapeGenericList.Add(objShapeGenericList);


                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Societa_Piva>>";
                                // The VAT label comes from the localized descriptions table, so
                                // the printed prefix follows the configured language.
                                objShapeGenericList.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[DescrizioniInLingua.PartitaIva] + ": " + ConfigurazioniSoftware.CurrentUser.PartitaIva;
                                ShapeGenericList.Add(objShapeGenericList);



                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Tes_Dip>>";
                                objShapeGenericList.Descrizione = Dipendente.NomeCompleto;
                                ShapeGenericList.Add(objShapeGenericList);

                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Tes_DataNascita>>";
                                objShapeGenericList.Descrizione = Dipendente.DataNascita.ToShortDateString();
                                ShapeGenericList.Add(objShapeGenericList);

                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Tes_DataAss>>";
                                objShapeGenericList.Descrizione = Dipendente.DataAssunzione.ToShortDateString();
                                ShapeGenericList.Add(objShapeGenericList);

                                objShapeGenericList = new GenericListClass();
                                objShapeGenericList.Key = "<<Tes_Matricola>>";
                                objShapeGenericList.Descrizione = Dipendente.Matricola;
                                ShapeGenericList.Add(objShapeGenericList);



                                ReplaceTemplateText(ShapeGenericList);


                                // The photo goes at the Tes_Foto bookmark inside the selected
                                // shape. Count is checked before Exists, and shapes without that
                                // bookmark are left unchanged.
                                if (objWord.Selection.Bookmarks.Count > 0)
                                    if (objWord.Selection.Bookmarks.Exists("Tes_Foto"))
                                    {
                                        objWord.Selection.Bookmarks["Tes_Foto"].Select();

                                        // ImageClass is used only to check that the photo file
                                        // loads as an image before Word is asked to insert it.
                                        ImageClass immagineProva = new ImageClass(ConfigurazioniSoftware.PercorsoFilesFoto + Dipendente.Foto);

                                        if (immagineProva.Image is Image)
                                            objWord.Selection.InlineShapes.AddPicture(ConfigurazioniSoftware.PercorsoFilesFoto + Dipendente.Foto, false, true);
                                        else
                                            objWord.Selection.Text = string.Empty;
                                    }

                            }
                        }


                        objWord.Selection.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToPrevious, 0);

                        // The lower-cased full name, cleaned of invalid characters, becomes the
                        // file name. A 45-character name is cut to its first 40 characters plus
                        // ".doc", giving 44 characters; shorter names just get ".doc" added.
                        string SaveFileName = FunzioniFiles.File.GetValidName(Dipendente.NomeCompleto.ToLower());

                        if (SaveFileName.Length > 40)
                            SaveFileName = SaveFileName.Substring(0, 40) + ".doc";
                        else
                            SaveFileName += ".doc";

                        // Two employees whose names give the same cleaned name produce the same
                        // path.
                        SaveDoc.SaveAs(SavingPath + SaveFileName);

                        // The document was just saved, so closing it without saving again discards
                        // nothing.
                        SaveDoc.Close(WdSaveOptions.wdDoNotSaveChanges);
                        SaveDoc.Dispose();

                    }
                }



                objDoc.Close();
                objDoc.Dispose();
                objDoc = null;
                // Word is quit at the end of each run; the next run starts a new Application
                // instance.
                objWord.Quit();
                objWord.Dispose();
            }
            catch (System.Exception ex)
            {
                // On any failure Word is quit and the full exception text is shown. The exception
                // is not rethrown, so the caller returns normally.
                objWord.Quit();
                objWord.Dispose();

                MessageBox.Show(ex.ToString(), ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Forces a collection and waits for finalizers, so that COM wrappers still held
                // for Word objects are released after Word has quit.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();





                ElaborazioneTerminata?.Invoke();
            }

        }



        /// <summary>
        /// Runs a replace-all for each token in list order through objWord.Selection, so the caller
        /// must first activate or select the target text. A null Descrizione is replaced with an
        /// empty string, which removes the token.
        /// </summary>
        private void ReplaceTemplateText(List<GenericListClass> ElementsList)
        {
            NetOffice.WordApi.Selection objSelection = objWord.Selection;

            foreach (GenericListClass RowElement in ElementsList)
            { 
                // The same Find object is reset on every pass, so formatting or match options left
                // from an earlier search do not carry over.
                NetOffice.WordApi.Find objFind = objSelection.Find;

                objFind.ClearFormatting();
                objFind.Replacement.ClearFormatting();
                objFind.Forward = true;
                // wdFindContinue lets the search wrap past the end and continue from the start, so
                // tokens before the selection are also reached.
                objFind.Wrap = WdFindWrap.wdFindContinue;
                objFind.Format = false;
                objFind.MatchCase = false;
                objFind.MatchWholeWord = false;
                objFind.MatchWildcards = false;
                objFind.MatchSoundsLike = false;
                objFind.MatchAllWordForms = false;
                objFind.Text = RowElement.Key;
                if (RowElement.Descrizione is string)
                    objFind.Replacement.Text = RowElement.Descrizione;
                else
                    objFind.Replacement.Text = string.Empty;

                // Only the Replace argument is given, as wdReplaceAll. The other arguments are
                // left missing, so the Text, Replacement and match settings set above are used.
                objFind.Execute(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, WdReplace.wdReplaceAll);
            }
        }
    }
}
