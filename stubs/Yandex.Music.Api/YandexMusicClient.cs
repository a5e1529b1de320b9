// Stand-in for the Yandex.Music.Api client library, which no registry here serves: only the members
// that YandexMusicDownloaderForm calls. It talks HTTP to the stand-in service (stubs/server.py) at
// the address in the YANDEX_MUSIC_API environment variable, by default http://127.0.0.1:8741/.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Yandex.Music.Api.Models;
using Yandex.Music.Api.Models.Account;

namespace Yandex.Music.Api.Models.Account
{
    public class YLoginInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

namespace Yandex.Music.Api.Models
{
    public class YArtist
    {
        public string Name { get; set; }
    }

    public class YTrack
    {
        internal Client.YandexMusicClient Client;
        public string Id { get; set; }
        public string Title { get; set; }
        public List<YArtist> Artists { get; set; } = new();
    }

    public class YAlbum
    {
        internal Client.YandexMusicClient Client;
        public string Id { get; set; }
        public List<List<YTrack>> Volumes { get; set; }
    }

    public class YPlaylist
    {
        public List<YTrack> Tracks { get; set; } = new();
    }
}

namespace Yandex.Music.Client
{
    public class YandexMusicClient
    {
        private readonly HttpClient http = new()
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("YANDEX_MUSIC_API") ?? "http://127.0.0.1:8741/")
        };

        /// <summary>Signs in with an OAuth token; false when the service refuses it.</summary>
        public bool Authorize(string token)
        {
            http.DefaultRequestHeaders.Authorization = new("OAuth", token);
            return Get("account/status") != null;
        }

        public YLoginInfo GetLoginInfo()
        {
            var json = Get("account/status") ?? throw new InvalidOperationException("Not authorized");
            return new YLoginInfo { FirstName = (string)json["firstName"], LastName = (string)json["lastName"] };
        }

        public YAlbum GetAlbum(string id)
            => Get($"albums/{id}") is JObject json ? ToAlbum(json) : null;

        public YPlaylist GetPlaylist(string user, string kind)
            => Get($"users/{user}/playlists/{kind}") is JObject json
                ? new YPlaylist { Tracks = json["tracks"].Select(ToTrack).ToList() }
                : null;

        public YTrack GetTrack(string id)
            => Get($"tracks/{id}") is JObject json ? ToTrack(json) : null;

        internal YAlbum ToAlbum(JToken json) => new()
        {
            Client = this,
            Id = (string)json["id"],
            Volumes = json["volumes"]?.Select(v => v.Select(ToTrack).ToList()).ToList()
        };

        internal YTrack ToTrack(JToken json) => new()
        {
            Client = this,
            Id = (string)json["id"],
            Title = (string)json["title"],
            Artists = json["artists"]?.Select(a => new YArtist { Name = (string)a["name"] }).ToList() ?? new()
        };

        /// <summary>The parsed reply, or null when the service answers 401 or 404.</summary>
        internal JObject Get(string path)
        {
            using var response = http.GetAsync(path).Result;
            if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Unauthorized)
                return null;
            response.EnsureSuccessStatusCode();
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}

namespace Yandex.Music.Client.Extensions
{
    public static class YandexMusicExtensions
    {
        /// <summary>The album with its volumes of tracks.</summary>
        public static YAlbum WithTracks(this YAlbum album)
            => album.Client.ToAlbum(album.Client.Get($"albums/{album.Id}/with-tracks"));

        /// <summary>The address of the track's audio file.</summary>
        public static string GetLink(this YTrack track)
            => (string)track.Client.Get($"tracks/{track.Id}/download-info")?["link"];
    }
}
