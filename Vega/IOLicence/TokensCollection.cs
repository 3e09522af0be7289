/*
 * Keeps one runtime Token per original token of a single licence, keyed by the Uid of its
 * OriginalToken, and refuses tokens whose LicenceID differs from that licence. CreateFromOriginals
 * rebuilds the set from the licence's OriginalTokens. PurgeExpiredTokens drops and returns tokens
 * past their expiry date. NbTokens produces a per-kind count that ShowTokens turns into a text
 * summary. Clear, Add, CreateFromOriginals, PurgeExpiredTokens and NbTokens take a lock on the
 * collection itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace IOLicence
{
    public sealed class TokensCollection : IEnumerable
    {
        /// <summary>
        /// Keyed by OriginalToken.Uid, so there is at most one token per original Uid.
        /// </summary>
        Dictionary<string, Token> _Tokens = new Dictionary<string, Token>();
        /// <summary>
        /// Licence whose LicenceID every added token must match and whose OriginalTokens seed
        /// CreateFromOriginals.
        /// </summary>
        IOLicence _licence;
        #region propriétés
        public int Count
        {
            get { return _Tokens.Count; }
        }
        //index par ID de token
        public Token this[string Index]
        {
            get
            {
                if (_Tokens.ContainsKey(Index))
                {
                    return _Tokens[Index];
                }
                else
                    return null;
            }
        }
        //index par Token
        public Token this[Token Token]
        {
            get
            {
                // The lookup uses only the Uid, so this returns the stored instance for that Uid,
                // which may be a different object from the one passed.
                if (_Tokens.ContainsKey(Token.OriginalToken.Uid))
                {

                    return _Tokens[Token.OriginalToken.Uid];

                }
                else
                    return null;
            }
        }

        #endregion

        #region constructeur/destructeur

        public TokensCollection(IOLicence myLicence)
        {
            this._licence = myLicence;
        }
        #endregion

        #region manipulation des tokens du jeton

        public void Clear()
        {
            lock (this)
            {
                _Tokens.Clear();
            }

        }
        //==============================================================
        public void Add(Token newToken)
        {
            lock (this)
            {
                //refuser les tokens provenant d'autres licences !
                if (newToken.OriginalToken.LicenceID != this._licence.LicenceID)
                {
                    throw new Exception(string.Format("Le jeton {0} n'est pas utilisable avec cette licence !", newToken.OriginalToken.Uid));
                }
                _Tokens.Add(newToken.OriginalToken.Uid, newToken);
            }
        }
        //==============================================================
        public void CreateFromOriginals()
        {
            // Add takes the same lock again; Monitor locks are reentrant, so the nested call does
            // not block.
            lock (this)
            {
                //Au cas où
                _Tokens.Clear();

                // One Token is wrapped per original; a licence holding two originals with the same
                // Uid makes Add throw partway, leaving the tokens added so far.
                foreach (OriginalToken tmpToken in this._licence.OriginalTokens)
                {
                    Add(new Token(tmpToken));
                }
            }
        }
        //==============================================================
        public Token[] PurgeExpiredTokens()
        {
            // Expired tokens are collected first and removed afterwards because a Dictionary
            // cannot be modified while its Values are being enumerated.
            List<Token> toDelete = new List<Token>();

            lock (this)
            {
                lock (this)
                {
                    foreach (Token record in _Tokens.Values)
                    {
                        // Strict comparison against local time: a token whose DateExpire equals
                        // the current instant is kept.
                        if (record.OriginalToken.DateExpire < DateTime.Now)
                        {
                            toDelete.Add(record);
                        }
                    }


                    foreach (Token TokenExpired in toDelete)
                    {
                        _Tokens.Remove(TokenExpired.OriginalToken.Uid);
                    }
                }
            }

            // Returns the removed tokens so the caller can react to them; the array is empty when
            // nothing expired.
            return toDelete.ToArray();
        }
        //==============================================================
        public void Remove(Token Token)
        {
            if (_Tokens.ContainsKey(Token.OriginalToken.Uid))
            {
                _Tokens.Remove(Token.OriginalToken.Uid);
            }
        }
        //==============================================================
        #endregion

        #region Tests sur la collection
        //==============================================================
        public bool Contains(string Uid)
        {
            return _Tokens.ContainsKey(Uid);
        }
        //==============================================================
        public bool Contains(Token Token)
        {
            return _Tokens.ContainsKey(Token.OriginalToken.Uid);
        }
        //==============================================================
        public bool Contains(OriginalToken Token)
        {
            return _Tokens.ContainsKey(Token.Uid);
        }
        //==============================================================
        //compte les jetons de chaque espèce qui sont dans l'état spécifié
        public Dictionary<TokenKind, int> NbTokens(TokenState StateWanted)
        {

            Dictionary<TokenKind, int> toReturn = new Dictionary<TokenKind, int>();

            lock (this)
            {
                //on ajoute tous les types existants au dictionnaire de retour
                foreach (TokenKind ItemType in Enum.GetValues(typeof(TokenKind)))
                {
                    // Every TokenKind is seeded with zero, so kinds with no matching token still
                    // appear and the increment below never hits a missing key.
                    toReturn.Add(ItemType, 0);
                }


                //on parcours les items existants dans la collection
                foreach (Token currenttoken in _Tokens.Values)
                {
                    //s'il sont dans l'état attendu
                    if ((currenttoken.State & StateWanted) > 0)
                    {
                        //on compte 'un de plus
                        int tmpCount = toReturn[currenttoken.OriginalToken.Kind];
                        tmpCount++;
                        toReturn[currenttoken.OriginalToken.Kind] = tmpCount;
                    }
                }

            }
            return toReturn;
        }

        //==============================================================
        #endregion

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates Token values only, not the Uid keys.
            return this._Tokens.Values.GetEnumerator();
        }

        #region static
        //##################################################################
        //prend une collection de jetons et retourne une chaîne de caractère résumant
        //la nature des jetons disponibles
        public static string ShowTokens(Dictionary<TokenKind, int> TokensList)
        {
            string Retour = "";

            foreach (KeyValuePair<TokenKind, int> kv in TokensList)
            {
                // Each entry adds "name=count; ", so the result keeps a trailing separator, and an
                // empty dictionary gives an empty string.
                Retour += kv.Key.ToString() + "=" + kv.Value.ToString() + "; ";
            }
            return Retour;
        }
        #endregion
    }
}
