/*
 * Request body listing the client's local follower records, each sent only as a Guid Id and a
 * RowVersion byte array.
 */
using System;
using System.Collections.Generic;

namespace BrameLin.Shared.Features.Sync.Contracts.Follower.Requests;

public record SyncRequest
{
    public required List<LocalFollowerDto> LocalFollowers { get; set; } = [];

    public record LocalFollowerDto
    {
        public required Guid Id { get; set; }

        public required byte[] RowVersion { get; set; }
    }
}
