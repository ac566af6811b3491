/*
 * Manages access tokens stored in the database. Each token has a GUID id, an owning user, an
 * expiry time, its original lifetime, a sliding flag and optional user data. Every public method
 * opens its own CcDbContext and disposes it before returning. Expired tokens are deleted lazily,
 * when validation or listing comes across them. Every deletion runs under one instance-level lock
 * in write mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CustomersCanvas.Core.Data;
using CustomersCanvas.Core.Exceptions;

namespace CustomersCanvas.Core
{
    public class TokenService : ITokenService
    {
        /// <summary>
        /// Only write mode is ever taken. The lock serializes deletes made through this instance,
        /// not those from other instances or processes.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public Token CreateToken(string userId, int validSeconds = 3600, bool updateOnCall = true, string userData = null)
        {
            using (var db = new CcDbContext())
            {
                var tokenId = Guid.NewGuid().ToString();
                // Example: validSeconds 3600 expires one hour from local now. A value of 0 or less
                // never expires, because the expiry becomes DateTime.MaxValue.
                var expireTime = validSeconds > 0 ? DateTime.Now.AddSeconds(validSeconds) : DateTime.MaxValue;
                var token = new Token
                {
                    TokenId = tokenId,
                    UserId = userId,
                    ExpireTime = expireTime,
                    OriginalSeconds = validSeconds,
                    UpdateOnCall = updateOnCall,
                    UserData = userData
                };
                db.Tokens.Add(token);
                db.SaveChanges();
                // The token is returned after SaveChanges, so its database Id has been filled in.
                return token;
            }
        }

        public bool ValidateToken(string tokenId, string userId)
        {
            using (var db = new CcDbContext())
            {
                var token = db.Tokens.FirstOrDefault(x => x.TokenId == tokenId && x.UserId == userId);
                if (token == null)
                    return false;

                // Expiry is compared with local time, the same clock CreateToken uses.
                if (token.ExpireTime < DateTime.Now)
                {
                    SafeDeleteTokens(db, new[] {token});
                    return false;
                }

                // Sliding expiry: each successful check resets the expiry to now plus the original
                // lifetime. Tokens with OriginalSeconds of 0 or less keep MaxValue.
                if (token.UpdateOnCall && token.OriginalSeconds > 0)
                {
                    token.ExpireTime = DateTime.Now.AddSeconds(token.OriginalSeconds);
                    db.SaveChanges();
                }

                return true;
            }
        }

        public List<Token> GetUserTokens(string userId, string userData = null)
        {
            using (var db = new CcDbContext())
            {
                // A null userData returns all of the user's tokens; otherwise only those whose
                // UserData matches exactly.
                var tokens = db.Tokens.Where(x => x.UserId == userId && (userData == null || x.UserData == userData)).ToList();
                tokens = FilterAndRemoveExpiredTokens(db, tokens);
                return tokens;
            }
        }

        /// <summary>
        /// Splits the tokens into expired and still valid, deletes the expired ones from the
        /// database, and returns only the valid ones.
        /// </summary>
        private List<Token> FilterAndRemoveExpiredTokens(CcDbContext db, IEnumerable<Token> result)
        {
            var expired = new List<Token>();
            var valid = new List<Token>();
            foreach (var token in result)
            {
                if (token.ExpireTime < DateTime.Now)
                    expired.Add(token);
                else
                    valid.Add(token);
            }

            if (expired.Any())
                SafeDeleteTokens(db, expired);

            return valid;
        }

        public void DeleteUserTokens(string userId)
        {
            using (var db = new CcDbContext())
            {
                var tokens = db.Tokens.Where(x => x.UserId == userId);
                if (tokens.Any())
                    SafeDeleteTokens(db, tokens);
            }
        }

        public void DeleteToken(string tokenId)
        {
            using (var db = new CcDbContext())
            {
                // When no token has this id, TokenNotFoundException is thrown instead of returning
                // quietly.
                var token = db.Tokens.FirstOrDefault(x => x.TokenId == tokenId);
                if (token == null)
                    throw new TokenNotFoundException(tokenId);

                SafeDeleteTokens(db, new[] {token});
            }
        }

        public Token UpdateToken(string tokenId, int? seconds = null)
        {
            using (var db = new CcDbContext())
            {
                var token = db.Tokens.FirstOrDefault(x => x.TokenId == tokenId);
                if (token == null)
                    throw new TokenNotFoundException(tokenId);

                // An explicit seconds value sets the expiry once and leaves OriginalSeconds alone,
                // so later sliding refreshes go back to the original lifetime. Without seconds,
                // tokens that never expire are returned unchanged.
                if (seconds.HasValue)
                {
                    token.ExpireTime = DateTime.Now.AddSeconds(seconds.Value);
                    db.SaveChanges();
                }
                else if (token.OriginalSeconds > 0)
                {
                    token.ExpireTime = DateTime.Now.AddSeconds(token.OriginalSeconds);
                    db.SaveChanges();
                }

                return token;
            }
        }

        public void DeleteAllTokens()
        {
            using (var db = new CcDbContext())
            {
                try
                {
                    _lock.EnterWriteLock();
                    // Raw SQL clears every row without loading any entities.
                    db.Database.ExecuteSqlCommand("DELETE FROM TOKENS");
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }
        }

        private void SafeDeleteTokens(CcDbContext db, IEnumerable<Token> tokens)
        {
            try
            {
                _lock.EnterWriteLock();
                // Tokens are re-queried by primary key inside the lock. Tokens already removed are
                // skipped, and SaveChanges runs only when something is left to delete.
                var tokenIds = tokens.Select(x => x.Id).ToArray();
                var toDelete = db.Tokens.Where(x => tokenIds.Contains(x.Id));
                if (toDelete.Any())
                {
                    db.Tokens.RemoveRange(toDelete);
                    db.SaveChanges();
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
