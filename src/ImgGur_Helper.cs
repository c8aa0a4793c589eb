using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Settings = Sniptool.Properties.Settings;

namespace Sniptool
{
    /// <summary>
    /// Uploads images to the image host (address and client id from the settings) and keeps
    /// the upload history in the Settings folder.
    /// </summary>
    public static class ImgGur_Helper
    {
        public static string History_File => Path.Combine(Einstellungen.Sniptool_Folder, "Settings", "upload_history.xml");

        /// <summary>
        /// Uploads the image file and adds it to the upload history. Throws when the host refuses
        /// the upload or cannot be reached.
        /// </summary>
        public static ImGur_Upload_File PostToImgur(string path)
        {
            using (HttpClient client = new HttpClient())
            using (MultipartFormDataContent form = new MultipartFormDataContent())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Client-ID", Settings.Default.Upload_Client_ID);
                form.Add(new ByteArrayContent(File.ReadAllBytes(path)), "image", Path.GetFileName(path));
                using (HttpResponseMessage response = client.PostAsync(Settings.Default.Upload_Url.TrimEnd('/') + "/3/image", form).Result)
                {
                    ImGur_Upload_File result;
                    using (Stream body = response.Content.ReadAsStreamAsync().Result)
                    {
                        result = (ImGur_Upload_File)new DataContractJsonSerializer(typeof(ImGur_Upload_File)).ReadObject(body);
                    }
                    if (!response.IsSuccessStatusCode || !result.success || result.data?.link == null)
                    {
                        throw new HttpRequestException("Upload refused: " + (int)response.StatusCode);
                    }
                    List<ImGur_Image> history = Load_History();
                    history.Add(result.data);
                    Directory.CreateDirectory(Path.GetDirectoryName(History_File));
                    using (FileStream fs = new FileStream(History_File, FileMode.Create))
                    {
                        new DataContractSerializer(typeof(List<ImGur_Image>)).WriteObject(fs, history);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// The uploads so far, oldest first; empty when there is no readable history.
        /// </summary>
        public static List<ImGur_Image> Load_History()
        {
            try
            {
                using (FileStream fs = new FileStream(History_File, FileMode.Open))
                {
                    return (List<ImGur_Image>)new DataContractSerializer(typeof(List<ImGur_Image>)).ReadObject(fs);
                }
            }
            catch (Exception)
            {
                return new List<ImGur_Image>();
            }
        }
    }
}
