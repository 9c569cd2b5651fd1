/*
 * Loads chat images and animated GIFs by URL into textures, with a disk cache under the persistent
 * data path. ImageProvider keeps one ImageResource per URL and ticks all of them from
 * AppModule.onUpdate from construction until Shutdown. Touch starts the asynchronous load on first
 * use; after that it hands the existing texture to onUpdateTexture. For GIFs, Update advances one
 * frame each time the current frame's delay has passed and at least one visible referencing
 * GObject remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GifDecoder;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Profiling;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;


namespace Scripts.Hotfix
{
   /// <summary>
   /// Describes a preset GIF: its display name, id and image source.
   /// </summary>
   public class GifItem
   {
      public string name;
      public string id;
      public string src;
   }

   public class ImageResource
   {
      private string src;
      private GifStream stream;
      /// <summary>
      /// Realtime of the last Touch; IsExpired measures from this value.
      /// </summary>
      private float latestUseTime;
      /// <summary>
      /// Delay of the GIF frame currently shown, set by NextFrame.
      /// </summary>
      private float frameDelayTime;
      private float lastUpdateTime;
      /// <summary>
      /// Keeps a second load from starting while one is in flight.
      /// </summary>
      private bool isRequesting;
      /// <summary>
      /// Set by Shutdown so that a load finishing afterwards drops its result.
      /// </summary>
      private bool isShutdown;

      public Texture2D texture;
      /// <summary>
      /// Invoked after a still image loads, when a GIF wraps back to its first frame, and on each
      /// Touch once a texture exists. GIF frames are otherwise drawn into the same texture in
      /// place, without a callback.
      /// </summary>
      public Action<Texture2D> onUpdateTexture;

      /// <summary>
      /// GObjects showing this image. CanUpdate removes entries that are null, hidden or inactive
      /// in the hierarchy.
      /// </summary>
      public List<GObject> RefObjects = new List<GObject>();

      public ImageResource(string url)
      {
         this.src = url;
      }

      public void Shutdown()
      {
         this.isShutdown = true;
         this.Release();
      }

      public void Touch()
      {
         this.latestUseTime = Time.realtimeSinceStartup;

         // A load starts only when no request is running and neither a stream nor a texture
         // exists. Both failure paths clear isRequesting, so a later Touch retries.
         if (!this.isRequesting && null == this.stream && null == this.texture)
         {
            this.isRequesting = true;
            this.Load();
         }
         else if (null != this.texture)
         {
            this.onUpdateTexture?.Invoke(this.texture);
         }
      }

      public void Update()
      {
         // Frames advance on real time: with a 0.1 s delay, the first Update more than 0.1 s after
         // the last advance moves on one frame. The timestamp is refreshed even when no
         // referencing object is visible, so hidden GIFs pause.
         if (null != this.stream && Time.realtimeSinceStartup - this.lastUpdateTime > this.frameDelayTime)
         {
            this.lastUpdateTime = Time.realtimeSinceStartup;

            if (CanUpdate())
            {
               this.NextFrame();
            }
         }
      }

      public bool IsExpired()
      {
         // A resource is expired after 3 seconds of real time without a Touch.
         return (Time.realtimeSinceStartup - this.latestUseTime) >= 3.0f;
      }

      /// <summary>
      /// Empties the reference list, disposes the GIF stream and destroys the texture object.
      /// </summary>
      public void Release()
      {
         this.RefObjects.Clear();

         this.stream?.Dispose();
         this.stream = null;

         if (null != this.texture)
         {
            UnityEngine.Object.Destroy(this.texture);
         }
      }

      /// <summary>
      /// async void, so all errors are caught here: the handler logs them and clears isRequesting.
      /// </summary>
      private async void Load()
      {
         try
         {
            src = WebAPI.AddHttpPrefix(src);
            string localPath = UnityEngine.Application.persistentDataPath + "/live/images/";
            if (!Directory.Exists(localPath))
            {
               Directory.CreateDirectory(localPath);
            }
            // The cache file is named after the last path segment of the prefixed URL.
            var localFileName = localPath + Path.GetFileName(src);

            bool existLocal = File.Exists(localFileName);
            // A cached file is read through the file protocol instead of the network.
            string url = existLocal ? ResourceModule.FileProtocol + localFileName : src;
            Debug.Log("[LiveDataChat]Try to load texture from=" + url);
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
               uwr.certificateHandler = new AppWebRequestCert();
               // Execution resumes once the request completes, and the resource may have been shut
               // down in the meantime, which the next check handles.
               await uwr.SendWebRequest().AsTask(null);

               if (!this.isShutdown)
               {
                  if (uwr.result == UnityWebRequest.Result.Success)
                  {
                     byte[] datas = uwr.downloadHandler.data;
                     // The decoder is chosen by the URL's ending: gif gives a GifStream drawn
                     // frame by frame, and anything else goes through LoadImage.
                     if (src.EndsWith("gif"))
                     {
                        this.stream = new GifStream(datas);
                        this.NextFrame();

                     }
                     else
                     {
                        // The 1x1 size is only a placeholder; LoadImage resizes the texture to the
                        // decoded image.
                        this.texture = new Texture2D(1, 1);
                        texture.LoadImage(datas);
                        this.onUpdateTexture?.Invoke(this.texture);
                     }

                     // Only a network download is written to the cache; a file read from the cache
                     // is not written again.
                     if (!existLocal)
                     {
                        // Tested on src like the decoder choice above; a non-GIF is re-encoded as
                        // JPG before caching.
                        if (src.EndsWith("gif"))
                        {
                           File.WriteAllBytes(localFileName, datas);
                        }
                        else
                        {
                           File.WriteAllBytes(localFileName, texture.EncodeToJPG());
                        }
                     }
                  }
                  else
                  {
                     Debug.LogErrorFormat("LoadTexture2D uwr.result {0}", uwr.result);
                  }
               }

               // Cleared whatever the outcome, so a failed download can be retried by a later
               // Touch.
               this.isRequesting = false;
            }
         }
         catch (Exception e)
         {
            this.isRequesting = false;
            Debug.Log("[LiveDataChat]Load gif failed, error=" + e);
         }
      }

      /// <summary>
      /// Reads tokens until the next image, draws it into a texture sized from the GIF header and
      /// stores its delay; comments and other tokens are consumed along the way.
      /// </summary>
      private void NextFrame()
      {
         var stream = this.stream;
         while (stream.HasMoreData)
         {
            switch (stream.CurrentToken)
            {
               case GifStream.Token.Image:
                  {
                     var image = stream.ReadImage();
                     if (null == this.texture)
                     {
                        this.texture = new Texture2D(stream.Header.width, stream.Header.height, TextureFormat.ARGB32, false);
                     }

                     this.frameDelayTime = image.DelaySeconds;
                     this.texture.SetPixels32(image.colors);
                     this.texture.Apply();

                     return;
                  }
               case GifStream.Token.Comment:
                  {
                     stream.ReadComment();
                     break;
                  }
               default:
                  {
                     stream.SkipToken();
                     break;
                  }
            }
         }

         // At the end of the stream it rewinds. If a texture exists, it recurses to draw the first
         // frame again and then notifies onUpdateTexture.
         stream.Reset(false, true);
         if (null != this.texture)
         {
            this.NextFrame();

            this.onUpdateTexture?.Invoke(this.texture);
         }
      }

      /// <summary>
      /// Returns true if any referencing object is non-null, visible and active in the hierarchy.
      /// As a side effect it removes every entry that is not, walking backwards so that RemoveAt
      /// does not skip items.
      /// </summary>
      public bool CanUpdate()
      {
         bool result = false;

         for (int i = this.RefObjects.Count - 1; i >= 0; --i)
         {
            var refObject = this.RefObjects[i];
            if (refObject != null && refObject.visible && refObject.displayObject.gameObject.activeInHierarchy)
            {
               result = true;
            }
            else
            {
               this.RefObjects.RemoveAt(i);
            }
         }

         return result;
      }
   }

   /// <summary>
   /// Holds one ImageResource per exact URL string; entries leave the map only through Shutdown.
   /// </summary>
   public class ImageProvider
   {
      private Dictionary<string, ImageResource> _images = new Dictionary<string, ImageResource>();

      public ImageProvider()
      {
         // Subscribes to the app update loop on construction. Only Shutdown unsubscribes.
         AppModule.onUpdate += this.Update;
      }

      /// <summary>
      /// Returns the cached resource, or creates and stores a new one. Creating it loads nothing;
      /// loading waits for Touch.
      /// </summary>
      public ImageResource RequireImage(string url)
      {
         var key = url;

         ImageResource image;
         if (this._images.TryGetValue(key, out image))
         {
            return image;
         }
         else
         {
            image = new ImageResource(url);
            this._images.Add(key, image);
            return image;
         }
      }

      /// <summary>
      /// Shuts down each resource so pending loads discard their results, then clears the map and
      /// removes the update hook.
      /// </summary>
      public void Shutdown()
      {
         foreach (var pair in this._images)
         {
            pair.Value.Shutdown();
         }

         this._images.Clear();
         AppModule.onUpdate -= this.Update;
      }

      /// <summary>
      /// An exception from one resource ends that tick's loop and is logged, so the resources after
      /// it in the map skip that frame.
      /// </summary>
      private void Update()
      {
         try
         {
            foreach (var pair in this._images)
            {
               pair.Value.Update();
            }
         }
         catch (Exception e)
         {
            HotLog.Debug("[ImageProvider]error=" + e);
         }
      }
   }

}
