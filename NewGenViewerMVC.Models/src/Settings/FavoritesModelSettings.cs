/*
 * Keeps the user's favorites as two parallel lists, one of keys and one of display names that
 * share indexes, and stores them in the inherited Settings table as two string arrays. The
 * constructor loads the file and then reads Favorites, which copies the stored arrays into the
 * lists. AddFavorite, AddFavorites, Remove and Clear edit the lists and write both arrays back.
 * Nothing reaches disk until SaveSettings is called.
 */
using System.Collections.Generic;
using System;

namespace NewGenViewerMVC.Models.Settings
{
    public class FavoritesModelSettings : SettingsModel
    {

        /// <summary>
        /// The key at each index pairs with the name at the same index in favoritesNames, and every
        /// edit changes both lists so they stay aligned.
        /// </summary>
        private List<String> favorites = new List<string>();
        private List<string> favoritesNames = new List<string>();
        private Dictionary<string, string> favoritesDictionary = new Dictionary<string, string>();

        public FavoritesModelSettings(string version)
        {
            this.fileName = "Favorites.xml";
            this.version = version;
            LoadSettings();
            // Reading Favorites fills the lists that AddFavorite and Remove change.
            _ = Favorites;
        }

        /// <summary>
        /// Each read rebuilds the lists from the stored arrays and refills one shared dictionary
        /// instance, so a dictionary a caller already holds changes on the next read; an empty
        /// dictionary is returned when either array is missing.
        /// </summary>
        public Dictionary<string, string> Favorites
        {
            get
            {
                if (this.Settings.ContainsKey("Favorites")
                    && this.Settings.ContainsKey("FavoritesNames"))
                {
                    favorites = new List<string>((string[])this.Settings["Favorites"]);
                    favoritesNames = new List<string>((string[])this.Settings["FavoritesNames"]);
                    favoritesDictionary.Clear();
                    for(int i = 0; i < favorites.Count ; i++)
                    {
                        favoritesDictionary.Add(favorites[i], favoritesNames[i]);
                    }
                    return favoritesDictionary;
                }
                else
                {
                    return new Dictionary<string, string>();
                }
            }
        }

        public void AddFavorite(string newFavorite, string name)
        {
            // A key that is already present keeps its first name and the new name is dropped, but
            // both arrays are still rewritten.
            if (!favorites.Contains(newFavorite))
            {
                favorites.Add(newFavorite);
                favoritesNames.Add(name);
            }
            StoreFavorites();
        }

        public void AddFavorites(Dictionary<string, string> newFavorites)
        {

            foreach (KeyValuePair<string,string> kvPair in newFavorites)
            {
                if (!favorites.Contains(kvPair.Key))
                {
                    favorites.Add(kvPair.Key);
                    favoritesNames.Add(kvPair.Value);
                }
            }
            StoreFavorites();
        }

        public void Remove(string favoriteToRemove)
        {
            int indexToRemove = favorites.IndexOf(favoriteToRemove);
            if (indexToRemove < 0)
            {
                return;
            }
            favorites.RemoveAt(indexToRemove);
            favoritesNames.RemoveAt(indexToRemove);
            StoreFavorites();
        }

        public void Clear()
        {
            favorites.Clear();
            favoritesNames.Clear();
            StoreFavorites();
        }

        private void StoreFavorites()
        {
            this.Settings["Favorites"] = favorites.ToArray();
            this.Settings["FavoritesNames"] = favoritesNames.ToArray();
        }
    }
}
