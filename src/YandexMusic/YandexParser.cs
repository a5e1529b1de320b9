/*
 * Turns a music service link into a kind and an id by stripping the site prefix and reading the
 * remaining path; playlists are packed as owner#number for the downloader to split.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MusicBox.YandexMusic
{
    public static class YandexParser
    {
        public enum IDType{ Track, Album, Playlist, Incorrect }

        public static (IDType Type, string id) ParseURL(string url)
        {
            IDType idt = IDType.Incorrect;
            string id = "";


            if (string.IsNullOrEmpty(url))
            {
                return (IDType.Incorrect, null);
            }
             // Only the exact https prefix is removed, so any other form of the link falls through
             // as Incorrect with an empty id; a query and a trailing slash are dropped.
             url = url.Replace("https://music.yandex.ru/", "").Split('?')[0].TrimEnd('/');
             
            if (url.StartsWith("users"))
            {
                idt = IDType.Playlist;
                id = url.Replace("users/", "").Replace("/playlists/", "#");
            }
            else
                if (url.StartsWith("album"))
            {
                


                if (url.Contains("track"))
                {
                    idt = IDType.Track;
                    // album/123/track/456 becomes 456.
                    id = Regex.Replace(url, @"album.\d*.track.", "");
                }
                else
                {
                    idt = IDType.Album;
                    id = url.Replace("album/", "");
                }
            }

            return (idt, id);
        }
    }
}
