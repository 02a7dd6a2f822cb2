/*
 * A WebClient whose every request gets the timeout, in milliseconds, given to the constructor.
 */
using System;
using System.Net;

public class WebClientWithTimeout : WebClient
{
    private readonly int _timeout;

    public WebClientWithTimeout(int timeout)
    {
        _timeout = timeout;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
        var request = base.GetWebRequest(address);
        if (request != null) {
            // base.GetWebRequest can return null, in which case no timeout is applied and the null
            // is passed on.
            request.Timeout = _timeout;
        }
        return request;
    }
}
