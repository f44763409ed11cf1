namespace GARTATRO.CadEx.Exception
{
    /// <summary>
    /// Why an import or an export failed: a message and the details gathered with it.
    /// </summary>
    public class ExceptionResponse
    {
        public string Message { get; }
        public string AdditionalInfos { get; private set; }

        public ExceptionResponse(string p_message)
        {
            Message = p_message;
            AdditionalInfos = string.Empty;
        }

        public void AddInformation(string p_information)
        {
            AdditionalInfos = string.IsNullOrEmpty(AdditionalInfos) ? p_information : AdditionalInfos + "\n" + p_information;
        }
    }
}
