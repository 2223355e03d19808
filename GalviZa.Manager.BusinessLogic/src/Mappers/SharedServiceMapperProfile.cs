/*
 * Defines an AutoMapper profile whose constructor configures no type maps, so it adds no mappings.
 */
using AutoMapper;

namespace GalviZa.Manager.BusinessLogic.Mappers
{
	public class SharedServiceMapperProfile : Profile
	{
		public SharedServiceMapperProfile()
		{
		}
	}
}
