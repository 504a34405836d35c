// Small working replacement for the SDWebImage Unity plugin (global namespace, as its callers use it):
// loads an image from an http(s) URL or a file path off the loop, reads its pixel size from the file's
// header (nothing is decoded), and on the loop puts a Texture2D of that size on the object's Renderer
// material or UI graphic, then raises OnImageSizeReady.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class SDWebImage : MonoBehaviour
{
    public string imageURL;
    /// <summary>Accepted; nothing is written to disk.</summary>
    public bool diskCache = true;
    /// <summary>When set, a URL loaded before reuses its texture.</summary>
    public bool memoryCache = true;

    /// <summary>Raised on the loop with the image's pixel size once its texture is in place (never on a failed load).</summary>
    public event Action<Vector2> OnImageSizeReady;

    static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
    static readonly HttpClient http = new HttpClient();

    /// <summary>Starts loading url; the texture and OnImageSizeReady follow on a later frame.</summary>
    public void SetImageWithURL(string url)
    {
        imageURL = url;
        if (memoryCache && url != null && cache.TryGetValue(url, out Texture2D cached))
        {
            HeadlessHost.Post(() => Show(cached));
            return;
        }
        Task.Run(() => Fetch(url)).ContinueWith(t => HeadlessHost.Post(() => Loaded(url, t)), TaskScheduler.Default);
    }

    static Task<byte[]> Fetch(string url)
    {
        if (string.IsNullOrEmpty(url)) throw new ArgumentException("empty URL");
        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return http.GetByteArrayAsync(url);
        string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
        return File.ReadAllBytesAsync(Path.GetFullPath(path));
    }

    void Loaded(string url, Task<byte[]> load)
    {
        if (memoryCache && cache.TryGetValue(url, out Texture2D cached)) { Show(cached); return; } // loaded meanwhile
        if (load.IsFaulted)
        {
            Debug.LogError("SDWebImage: could not load " + url + ": " + load.Exception.GetBaseException().Message);
            return;
        }
        if (!ImageHeader.TryReadSize(load.Result, out int width, out int height))
        {
            Debug.LogError("SDWebImage: " + url + " is not a PNG or JPEG image");
            return;
        }
        string file = url.Contains("://") ? Path.GetFileName(new Uri(url).AbsolutePath) : Path.GetFileName(url);
        var texture = new Texture2D(width, height) { name = file };
        if (memoryCache) cache[url] = texture;
        Show(texture);
    }

    void Show(Texture2D texture)
    {
        if (this == null) return; // destroyed while loading
        Renderer renderer = GetComponent<Renderer>();
        Graphic graphic = GetComponent<Graphic>();
        if (renderer != null)
        {
            if (renderer.sharedMaterial == null) renderer.sharedMaterial = new Material((Shader)null) { name = texture.name };
            renderer.sharedMaterial.mainTexture = texture;
        }
        else if (graphic is RawImage raw) raw.texture = texture;
        else if (graphic != null)
            graphic.material = new Material(graphic.material ?? new Material((Shader)null)) { mainTexture = texture };
        OnImageSizeReady?.Invoke(new Vector2(texture.width, texture.height));
    }
}
