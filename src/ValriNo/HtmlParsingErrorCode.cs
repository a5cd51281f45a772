namespace ValriNo
{
    /// <summary>
    /// The value of IParser.Error. 0 is no error.
    /// </summary>
    public enum HtmlParsingErrorCode : uint
    {
        UnsupportedSite = 1,
        ConnectionErrorUnderlin,
        ProxyError,
        LoginFailed,
        LoginAuthNeeded,
        RedirectURL,
        ExpectedStringNotFound,
        UnknownParsingError,
        UnknownError
    }
}
