/*
 * WPF validation rules that parse the bound value's text and accept it only inside a fixed,
 * inclusive range, putting that range in the failure message. The integer rules use int.TryParse,
 * so decimal text such as "1.5" fails them. The float rules use float.TryParse with the current
 * culture, not the cultureInfo argument. A null value throws from value.ToString() instead of
 * producing a failed result.
 */
using System.Windows.Controls;
using System.Globalization;

namespace RaCtrlBox.Engines
{
    public class RangeValidation0_100 : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int m_testResult = 0;
           
            // Both bounds are inclusive: 0 and 100 pass, while -1, 101 and non-numeric text fail.
            if (int.TryParse(value.ToString(), out  m_testResult) == true && 0 <= m_testResult && m_testResult <=100)
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false,"Validation Failed,between [0,100]");
        }


    }

    public class RangeValidation0_15 : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int m_testResult = 0;

            // The same check is applied with an upper bound of 15: for example 15 passes and 16
            // fails.
            if (int.TryParse(value.ToString(), out  m_testResult) == true && 0 <= m_testResult && m_testResult <= 15)
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, "Validation Failed,between [0,15]");
        }


    }

    public class RangeValidationByte : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int m_testResult;

            // The range matches a byte, so a value that passes can be cast to byte without
            // overflow.
            if (int.TryParse(value.ToString(), out m_testResult) && 0 <= m_testResult && m_testResult <= 255)
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, "Validation Failed,between [0,255]");
        }
    }

    public class RangeValidationUInt16 : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int m_testResult;

            // The range matches UInt16: 65535 passes and 65536 fails.
            if (int.TryParse(value.ToString(), out m_testResult) && 0 <= m_testResult && m_testResult <= 65535)
            {
                return new ValidationResult(true,null);
            }
            return new ValidationResult(false, "Validation Failed,between [0,65535]");
        }
    }

    public class RangeValidationBFloat : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float m_testResult;

            // 25.5 is exactly representable as a float, so typing 25.5 passes while 25.6 fails.
            if (float.TryParse(value.ToString(), out m_testResult) && 0 <= m_testResult && m_testResult <=25.5)
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, "Validation Failed, between [0.0,25.5]");
        }
    }

    public class RangeValidationUFloat : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float m_testResult;

            // 6553.5 is also exact in float, so the upper bound itself passes while 6553.6 fails.
            if (float.TryParse(value.ToString(), out m_testResult) && 0 <= m_testResult && m_testResult <= 6553.5)
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, "Validation Failed, between [0.0,6553.5]");
        }
    }

   
}
