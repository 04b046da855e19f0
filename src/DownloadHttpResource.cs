using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

using System.IO;
using System.Net;
using System.Windows;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Windows.Controls;

namespace Currencies
{
    /// <summary>
    /// 这是一个文件下载工具类，主要提供http协议的文件的下载
    /// 这是一个异步的操作，所以必须提供一个事件来处理异步完成之后的操作，例如处理数据的解析和传到客服端等等。
    /// </summary>
    public class DownloadHttpResource
    {
        /// <summary>
        /// 声明委托和事件，事件主要是作为对完成之后的文件处理，所以返回的是下载到的文件内容
        /// </summary>
        /// <param name="error"></param>
        /// <param name="str"></param>
        public delegate void DownLoadDoneEvent(bool error, string str);

        //声明一个http下载资源协议
        private WebClient client;

        //下载文件协议
        public DownloadHttpResource()
        {
            client = new WebClient();
            // Buffering loads the whole reply before completion fires, which lets Length and
            // Position be used on the stream below.
            client.AllowReadStreamBuffering = true;
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);
        }

        //声明DownLoadDoneEvent事件
        //当下载文件完成之后触发这个事件
        public event DownLoadDoneEvent DownLoadDone;

        /// <summary>
        /// 这个事件是以异步方式完成的，完成之后触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            bool error = false;
            string resultStr = "";
            try
            {
                // Result throws if the request failed or was cancelled; the catch below then calls
                // subscribers with the error flag and an empty string.
                Stream stream = e.Result;
                // An empty reply reaches subscribers as an empty string.
                if (stream != null && stream.Length > 0)
                {
                    // Rewinding makes ReadToEnd start from the first byte of the buffered body.
                    stream.Position = 0;
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
                stream.Close();

                //调用自身声明的DownLoadDoneEvent事件
                DownLoadDone(error, resultStr);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Failed! ... \r\n" + ex.ToString());
                if (e.Error != null)
                {
                    error = true;
                    DownLoadDone(error, resultStr);
                }
            }
        }

        /// <summary>
        /// 获取指定的网络文件
        /// </summary>
        /// <param name="location"></param>
        public void GetWebResource(string location)
        {
            // Returns at once; the text arrives later through client_OpenReadCompleted.
            client.OpenReadAsync(new Uri(location));
        }
    }
}
