/*
 * Performs an HTTP GET through the native libcurl library by P/Invoke. HttpGet initialises
 * libcurl, creates an easy handle, sets the URL, CA bundle and a write callback, then runs the
 * transfer. libcurl hands the body in chunks to WriteCallbackMethod, which appends them to a
 * static StringBuilder that HttpGet clears before the transfer and reads afterwards. Because that
 * buffer is shared by all calls, two HttpGet calls must not run at the same time.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public class CurlWrapper
{
    // Constants
    public const int CURL_GLOBAL_ALL = 3;
    public const int CURLOPT_URL = 10002;
    public const int CURLOPT_RETURNTRANSFER = 19913;
    public const int CURLOPT_WRITEFUNCTION = 20011;
    public const int CURLOPT_CAINFO = 10065;
    public const int CURLOPT_WRITEDATA = 10001;
    // DllImport statements
    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_global_init(int flags);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr curl_easy_init();

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void curl_easy_cleanup(IntPtr curl);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_easy_setopt(IntPtr curl, int option, IntPtr value);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_easy_perform(IntPtr curl);
    // Method to handle writing response data
    private static int WriteCallbackMethod(IntPtr ptr, int size, int nmemb, IntPtr userdata)
    {
        // libcurl delivers nmemb items of size bytes each, e.g. size 1 and nmemb 512 give 512
        // bytes to copy out of native memory.
        int actualSize = size * nmemb;
        byte[] data = new byte[actualSize];
        Marshal.Copy(ptr, data, 0, actualSize);
        string response = Encoding.UTF8.GetString(data);
        // Each chunk is decoded as UTF-8 on its own and appended to the static buffer.
        responseBuilder.Append(response);
        // Returning the full byte count tells libcurl the chunk was consumed; a different value
        // makes libcurl abort the transfer.
        return actualSize;
    }

    // Delegate for write callback method
    public delegate int WriteCallback(IntPtr ptr, int size, int nmemb, IntPtr userdata);

    // Buffer to store response data
    private static StringBuilder responseBuilder = new StringBuilder();

    // Method to perform HTTP GET request
    public static string HttpGet(string url, string caCertPath = "")
    {
        caCertPath = "cacert.pem";
        curl_global_init(CURL_GLOBAL_ALL);

        IntPtr curlHandle = curl_easy_init();
        if (curlHandle == IntPtr.Zero)
            throw new Exception("Failed to initialize CURL");

        // Allocate memory for the URL and CA cert paths
        IntPtr urlPtr = Marshal.StringToHGlobalAnsi(url);
        // Both strings are copied to unmanaged ANSI memory that libcurl reads during the transfer;
        // the finally block frees them after the handle is cleaned up.
        IntPtr caPtr = Marshal.StringToHGlobalAnsi(caCertPath);

        try {
            curl_easy_setopt(curlHandle, CURLOPT_URL, urlPtr);
            curl_easy_setopt(curlHandle, CURLOPT_CAINFO, caPtr);

            // Define the write callback
            WriteCallback callback = new WriteCallback(WriteCallbackMethod);
            // The native function pointer does not keep the delegate alive, so the delegate has to
            // stay reachable until curl_easy_perform returns.
            IntPtr callbackPtr = Marshal.GetFunctionPointerForDelegate(callback);
            curl_easy_setopt(curlHandle, CURLOPT_WRITEFUNCTION, callbackPtr);

            // Clear the response buffer
            responseBuilder.Clear();

            // Perform the GET request
            curl_easy_perform(curlHandle);
            // Keeps the callback delegate from being collected while libcurl may still call
            // through its pointer during the transfer.
            GC.KeepAlive(callback);
        } finally {
            // Clean up
            curl_easy_cleanup(curlHandle);
            Marshal.FreeHGlobal(urlPtr);
            if (caPtr != IntPtr.Zero)
                Marshal.FreeHGlobal(caPtr);
        }

        // Return the accumulated response
        return responseBuilder.ToString();
    }
}
