/*
 * Declares the local replica repository: look a replica up by Guid, or list replicas of one
 * VirtualDriveType.
 */
using System;
using System.Collections.Generic;
using DB.Client.Entity.Local;
using DB.Repository;
namespace DB.Client.Repository.Local
{
	public interface ILocalReplicaRepository : IRepository<LocalReplica>
	{
		LocalReplica GetByID(Guid id);
		List<LocalReplica> GetLocalReplicasByType(VirtualDriveType pType);
	}
}
