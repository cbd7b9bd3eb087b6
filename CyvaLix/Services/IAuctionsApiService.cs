/*
 * Declares the Refit contract for auction calls: listing auctions or fetching one by Guid,
 * bidding, donating and marking favorites. Calls that return a plain Task report only completion,
 * with no ServiceResponse wrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyvaLix.Models;
using Refit;

namespace CyvaLix.Services
{
    public interface IAuctionsApiService
    {
        [Get("/Auctions")]
        Task<List<AuctionDto>> GetAuctions(int userId);

        [Get("/Auctions")]
        Task<AuctionDto> GetAuction(int userId, Guid auctionId);

        [Post("/Bids")]
        Task Bid(NewBid newBid);

        [Post("/Donations")]
        Task Donate(NewBid newBid);

        [Put("/AuctionUsers")]
        Task SetFavoriteAuctionStatusForUser(int userId, string username, Guid auctionId, bool favoriteAuction);
    }
}
