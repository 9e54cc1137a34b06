/*
 * Captures the status code, error text and downloaded bytes of a finished UnityWebRequest at
 * construction; stringValue decodes those bytes as UTF-8 on every read.
 */
using System.Text;
using UnityEngine.Networking;

namespace RentaLia.Client
{
    public class UnityWebResponse
    {
        public UnityWebResponse(UnityWebRequest response)
        {
            responseCode = response.responseCode;
            errorMessage = response.error;
            data = response.downloadHandler.data;
        }

        public long responseCode { get; private set; }
        public string errorMessage { get; private set; }
        public byte[] data { get; private set; }

        public string stringValue => Encoding.UTF8.GetString(data);
    }
}
