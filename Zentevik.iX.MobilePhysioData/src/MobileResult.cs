/*
 * Reports the outcome of an operation as a subject, a result code and a text, all of which can
 * still be changed after construction.
 */
using System;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    public class MobileResult
    {
        private MobileResultCodes _resultCode;
        private string _resultSubject = string.Empty;
        private string _resultText = string.Empty;

        /// <summary>
        /// Fields that a constructor does not set keep their defaults: both strings stay empty and
        /// the code holds the MobileResultCodes zero value, so new MobileResult("x") has the
        /// default code and empty text.
        /// </summary>
        public MobileResult()
        {
        }

        public MobileResult(string resultSubject)
        {
            _resultSubject = resultSubject;
        }

        public MobileResult(MobileResultCodes resultCode)
        {
            _resultCode = resultCode;
        }

        public MobileResult(string resultSubject, MobileResultCodes resultCode, string resultText)
        {
            _resultSubject = resultSubject;
            _resultCode = resultCode;
            _resultText = resultText;
        }

        public string ResultSubject
        {
            get => _resultSubject;
            set => _resultSubject = value;
        }

        public MobileResultCodes ResultCode
        {
            get => _resultCode;
            set => _resultCode = value;
        }

        public string ResultText
        {
            get => _resultText;
            set => _resultText = value;
        }
    }
}
