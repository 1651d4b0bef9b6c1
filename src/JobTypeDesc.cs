/*
 * Pairs an optional job type with the name shown for it; a null JobType leaves the type unset.
 */
using Plugin.SEM.Interfaces.Enums;

using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
	public class JobTypeDesc
	{
		public Nullable<JobType> JobType
		{
			get;
			set;
		}

		public String DisplayName
		{
			get;
			set;
		}
	}
}
