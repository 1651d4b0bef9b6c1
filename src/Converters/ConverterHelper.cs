/*
 * Registers TypeConverter attributes for several settings and structure types at runtime through
 * TypeDescriptor, so reflection-based consumers such as property grids use those converters.
 * AssignTypeConverters is the single entry point, and a static flag makes it run its registrations
 * once per process.
 */
using AutoFunctionLibrarySem.Interfaces.Settings;
using Plugin.SEM.Infrastructure;
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Converters {
	public class ConverterHelper {
		private static bool wasAssigned;

		public static void AssignTypeConverters() {
			// The flag is set only after every registration succeeds, so a call that throws
			// partway leaves it false and a later call repeats the work.
			if (wasAssigned)
				return;

			AssignTypeConverter<AutoFunctionLibrarySem.Interfaces.Structures.IReducedAreaLocation, ReducedAreaLocationConverter>();
			AssignTypeConverter<AutoFunctionLibrarySem.Interfaces.Structures.IReducedAreaSettings, ReducedAreaSettingsConverter>();
			AssignTypeConverter<AutoFunctionLibrarySem.Interfaces.Structures.IImageResolution, ResolutionConverter>();
			AssignTypeConverter<Rendario.Applications.SAL.ScanResolution, ScanResolutionConverter>();

			AssignTypeConverter<IAutoContrastBrightnessSettings, ExpandableObjectConverter>();
			AssignTypeConverter<IAutoFocusSettings, ExpandableObjectConverter>();

			TypeDescriptor.AddAttributes(typeof(AutoFunctionLibrarySem.Interfaces.Structures.IReducedAreaSettings), new FlatChildrenAttribute());

			wasAssigned = true;
		}

		private static void AssignTypeConverter<TType, TConverterType>() {
			TypeDescriptor.AddAttributes(typeof(TType), new TypeConverterAttribute(typeof(TConverterType)));
		}

		public ConverterHelper() {
		}
	}
}
