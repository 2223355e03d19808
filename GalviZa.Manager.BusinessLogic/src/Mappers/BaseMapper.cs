/*
 * Builds one AutoMapper mapper when constructed, from the TProfile profile plus any extra profile
 * types passed in, and exposes it to subclasses through Mapper.
 */
using System;
using AutoMapper;

namespace GalviZa.Manager.BusinessLogic.Mappers;

public class BaseMapper<TProfile> where TProfile : Profile
{
	protected IMapper Mapper { get; }
	public BaseMapper(Type[]? profiles = null)
	{
		Mapper = new MapperConfiguration(config =>
		{
			config.AddProfile(typeof(TProfile));
			if (profiles == null) return;
			foreach (var profile in profiles)
			{
				// IsSubclassOf is false for Profile itself, so only types derived from it are
				// accepted.
				if (profile.IsSubclassOf(typeof(Profile)))
				{
					config.AddProfile(profile);
				}
				else
				{
					throw new ArgumentException("Profiles provided contain type that dozen extend Profile", nameof(profiles));
				}
			}
		}).CreateMapper();
	}
}
