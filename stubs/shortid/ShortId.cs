// Remplaçant du paquet NuGet shortid, qu'aucun registre ne sert ici : seul ShortId.Generate,
// appelé par MainWindow.HandleUserId, est écrit.
using System;
using System.Text;

namespace shortid
{
    public static class ShortId
    {
        private const string LETTERS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string NUMBERS = "0123456789";
        private const string SPECIALS = "-_";
        private const int LENGTH = 10;
        private static readonly Random Random = new Random();

        /// <summary>
        /// Génère un identifiant aléatoire de lettres, avec des chiffres et des caractères spéciaux seulement si demandés.
        /// </summary>
        public static string Generate(bool useNumbers, bool useSpecial)
        {
            string pool = LETTERS + (useNumbers ? NUMBERS : "") + (useSpecial ? SPECIALS : "");
            var id = new StringBuilder(LENGTH);
            lock (Random)
            {
                for (int i = 0; i < LENGTH; i++)
                {
                    id.Append(pool[Random.Next(pool.Length)]);
                }
            }
            return id.ToString();
        }
    }
}
