/*
 * Loads a CAD file into a fresh ModelData_Model and reports failures through an ExceptionResponse
 * instead of throwing. Read asks ReaderFactory for a format reader. When the factory reports
 * READER_BYPASSED, the model opens the file itself; otherwise the reader reads the file and then
 * transfers its content into the model. ProgressStatus must be set before Read, since every step
 * checks it for cancellation.
 */
using cadex;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;

namespace GARTATRO.CadExchanger.Reader
{
    public class FileReader
    {
        /// <summary>
        /// Replaced on each Read and cleared whenever reading fails or is cancelled.
        /// </summary>
        public ModelData_Model Model { get; private set; }
        public Base_ProgressStatus ProgressStatus { get; set; }
        public string Filepath { get; private set; }

        public FileReader()
        {
            Model = null;
            ProgressStatus = null;
            Filepath = string.Empty;
        }

        /// <summary>
        /// Returns true only when the model was filled without cancellation. On failure the model
        /// is cleared and p_response carries the reason. Only Base_Exception is caught; other
        /// exceptions propagate to the caller.
        /// </summary>
        public bool Read(string p_cadFileName, out ExceptionResponse p_response)
        {
            Model = new ModelData_Model();
            Filepath = p_cadFileName;
            // Assigned because it is an out parameter; OpenReader overwrites it on the next line.
            p_response = new ExceptionResponse(string.Empty);

            var status = ReaderFactory.OpenReader(out var reader, out p_response, p_cadFileName, false);
            // The branches exclude each other: either the model reads the file natively or the
            // returned reader is used.
            if (status == ReaderFlag.READER_BYPASSED)
            {
                if (!ProgressStatus.WasCanceled())
                {
                    // Let CAD Exchanger Model to read the file internally
                    try
                    {
                        if (!Model.Open(new Base_UTF16String(p_cadFileName), false, ProgressStatus))
                        {
                            Model.Clear();
                            p_response = new ExceptionResponse("Model can't read file " + p_cadFileName);
                            return false;
                        }
                    }
                    catch (Base_Exception e)
                    {
                        Model.Clear();
                        p_response = ExceptionHandler.CreateResponse(e);
                        return false;
                    }
                }
            }
            else
            {
                if (!ProgressStatus.WasCanceled())
                {
                    // The reader reports into the same progress status, within the 20-unit and
                    // 10-unit scopes below.
                    reader.SetProgressStatus(ProgressStatus);

                    // Reading from the file, reserve 20% of progress is enough for this
                    using (var scope = new Base_ProgressScope(ProgressStatus, 20f))
                    {
                        try
                        {
                            if (!reader.ReadFile(new Base_UTF16String(p_cadFileName)))
                            {
                                Model.Clear();
                                string reason = "Reader (" + reader.GetType().FullName + ") can't read file " +
                                                p_cadFileName;
                                p_response = new ExceptionResponse(reason);
                                return false;
                            }
                        }
                        catch (Base_Exception e)
                        {
                            Model.Clear();
                            p_response = ExceptionHandler.CreateResponse(e);
                            return false;
                        }
                    }
                }

                // Transfer runs only after the read step. The cancellation check is repeated
                // because the read can be cancelled midway.
                if (!ProgressStatus.WasCanceled())
                {
                    // Transfering is a part of reading process, reserve 10% of progress is enough for this
                    using (var scope = new Base_ProgressScope(ProgressStatus, 10f))
                    {
                        try
                        {
                            if (!reader.Transfer(Model))
                            {
                                Model.Clear();
                                string reason = "Reader (" + reader.GetType().FullName +
                                                ") can't create model for " + p_cadFileName;
                                p_response = new ExceptionResponse(reason);
                                return false;
                            }
                        }
                        catch (Base_Exception e)
                        {
                            Model.Clear();
                            p_response = ExceptionHandler.CreateResponse(e);
                            return false;
                        }
                    }
                }
            }

            // A cancellation during any step ends here: the model is cleared and false is
            // returned, with p_response left as OpenReader set it.
            if (ProgressStatus.WasCanceled())
            {
                Model.Clear();
                return false;
            }

            return true;
        }
    }
}
