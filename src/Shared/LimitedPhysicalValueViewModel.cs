/*
 * Formats a bounded numeric value and its two limits as text with a unit and a display format, and
 * parses edited text back into the value. Each getter converts the number to double and hands it
 * to Formatter.ValueToString. A null number gives an empty string, and an OverflowException gives
 * a fixed message. The ValueStr setter parses with Formatter.StringToValue and converts the double
 * to T, unwrapping Nullable types. For plain double, it snaps a result lying next to a limit onto
 * that limit before assigning Value.
 */
using System;
using Rendario.Applications.Common;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Rendario.Common.Types;
using Plugin.SEM.Infrastructure;

using static System.FormattableString;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared
{
   /// <summary>
   /// Minimum and maximum are kept by the base class, while Unit and Format are read on every
   /// conversion in both directions, so changing either one changes how the next string is produced
   /// or parsed.
   /// </summary>
   public class LimitedPhysicalValueViewModel<T> : LimitedValueViewModel<T> where T : IComparable
   {
      public Format Format { get; set; }

      public Unit Unit { get; set; }

      public LimitedPhysicalValueViewModel(T minimum, T maximum, Unit unit, Format format) : base(minimum, maximum)
      {
         Unit = unit;
         Format = format;
      }


      public override string MinimumStr
      {
         get
         {
            
            try
            {
               // For a non-nullable value type T this comparison is always false, so the empty
               // string only appears for reference types or a Nullable T without a value.
               if (Minimum == null)
               {
                  return "";
               }

               // An OverflowException raised while converting or formatting is caught below, so
               // the binding receives a message string instead of an exception.
               return Formatter.ValueToString(Convert.ToDouble(Minimum), Unit, Format);
            }
            catch (OverflowException)
            {
               return "value too big";
            }
         }
      }

      public override string MaximumStr
      {
         get
         {
            
            try
            {
               if (Maximum == null)
               {
                  return "";
               }

               return Formatter.ValueToString(Convert.ToDouble(Maximum), Unit, Format);
            }
            catch (OverflowException)
            {
               return "value too big";
            }
         }
      }

      public override string ValueStr
      {
         get
         {
            
            try
            {
               if (Value == null)
               {
                  return "";
               }

               return Formatter.ValueToString(Convert.ToDouble(Value), Unit, Format);
            }
            catch (OverflowException)
            {
               return "value too big";
            }
         }
         set
         {
            var valueStr = Formatter.StringToValue(value, Unit, Format);
            // Text that does not parse gives NaN; as in the base class, the stored value is shown
            // again.
            if (double.IsNaN(valueStr))
            {
               OnPropertyChanged(() => Value);
               OnPropertyChanged(() => ValueStr);
               return;
            }
            T valueToSet;
            var modelType = typeof(T);
            // Convert.ChangeType cannot target Nullable<X> directly, so the double is converted to
            // the underlying X and the boxed result is cast to T.
            if (modelType.IsGenericType && modelType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
               Type targetType = Nullable.GetUnderlyingType(modelType);
               valueToSet = (T)Convert.ChangeType(valueStr, targetType);
            }
            else
            { 
               // For an integral T, Convert.ChangeType rounds to the nearest integer with ties
               // going to even, so parsed 2.5 becomes 2 and 3.5 becomes 4.
               valueToSet = (T) Convert.ChangeType(valueStr, typeof(T));
            }
            // Due to rounding errors, we want to be sure that we are within our limits.
            // Since we need to make sure that we can use our boundaries due to user flexibility,
            // we need part that makes sure we don't go out of bounds.
            if (modelType == typeof(double))
            {
               // The test applies only when T is exactly double, so a Nullable double is never
               // snapped. The maximum is tested first, so when both limits are within precision of
               // the input, the maximum wins.
               double precision = 0.00000000000001;
               if (Utils.DoublesAreCloseEnough(valueStr, Convert.ToDouble(Maximum), precision))
               {
                  valueToSet = Maximum;
               }
               else if (Utils.DoublesAreCloseEnough(valueStr, Convert.ToDouble(Minimum), precision))
               {
                  valueToSet = Minimum;
               }
            }
            // The assignment goes through the base class Value setter, which also applies to the
            // snapped limit values.
            Value = valueToSet;
         }
      }

      /// <summary>
      /// Formats an arbitrary value with the same Unit and Format as the getters, but without
      /// catching OverflowException.
      /// </summary>
      public string FormatGivenValue(T value)
      {
         
         if (value == null)
         {
            return "";
         }
         return Formatter.ValueToString(Convert.ToDouble(value), Unit, Format);
      }
   }

   /// <summary>
   /// An empty abstract type that adds nothing to NotifyPropertyChanged.
   /// </summary>
   public abstract class LimitedValue : NotifyPropertyChanged
   {

   }
}
