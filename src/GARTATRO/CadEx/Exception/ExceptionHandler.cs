namespace GARTATRO.CadEx.Exception
{
    /// <summary>
    /// Turns the SDK's exceptions into responses; with exceptions disabled, only the message is kept.
    /// </summary>
    public static class ExceptionHandler
    {
        public static bool ExceptionsEnabled { get; private set; }

        public static void EnableExceptions(bool p_enabled)
        {
            ExceptionsEnabled = p_enabled;
        }

        public static ExceptionResponse CreateResponse(cadex.Base_Exception p_exception)
        {
            var response = new ExceptionResponse(p_exception.Message);
            if (ExceptionsEnabled)
                response.AddInformation(p_exception.GetType().Name + "\n" + p_exception.StackTrace);
            return response;
        }
    }
}
