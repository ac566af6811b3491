/*
 * Declares token operations keyed by user id or token id: create, validate, list, update and
 * delete.
 */
using System.Collections.Generic;
using CustomersCanvas.Core.Data;

namespace CustomersCanvas.Core
{
    public interface ITokenService
    {
        /// <summary>
        /// Defaults are 3600 seconds of validity, updateOnCall true, and no user data.
        /// </summary>
        Token CreateToken(string userId, int validSeconds = 3600, bool updateOnCall = true, string userData = null);
        bool ValidateToken(string tokenId, string userId);
        List<Token> GetUserTokens(string userId, string userData = null);
        void DeleteUserTokens(string userId);
        void DeleteToken(string tokenId);
        Token UpdateToken(string tokenId, int? seconds = null);
        void DeleteAllTokens();
    }
}
