/*
 * Mapper built from the shared service profile plus any extra profiles given.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Mappers;

public class ServiceMappers : BaseMapper<SharedServiceMapperProfile>, IServiceMappers
{
	public ServiceMappers(Type[]? profiles = null) : base(profiles)
	{
	}
}
