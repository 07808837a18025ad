namespace QuameLor.Core
{
	/// <summary>
	/// class for passing data to worker threads for certificate revocation check 
	/// </summary>
	public class RevocationCheckThreadData
	{
		/// <summary>
		/// All setters are private, so state changes only through the constructor and
		/// FinishWithResult.
		/// </summary>
		private SBX509.TElX509Certificate mCertificate = null;
        /// <summary>
        /// 証明書
        /// </summary>
        public SBX509.TElX509Certificate Certificate
		{
			get { return mCertificate; }
			private set { mCertificate = value; }
		}

		private bool mFinished = false;
        /// <summary>
        /// 完了フラグ
        /// </summary>
        public bool Finished
		{
			get { return mFinished; }
			private set { mFinished = value; }
		}

		private CertRevocationCheckResult mResult = null;
        /// <summary>
        /// リザルト
        /// </summary>
        public CertRevocationCheckResult Result {

			get { return mResult; }
			private set { mResult = value; }
		}


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="cert"></param>
		public RevocationCheckThreadData(SBX509.TElX509Certificate cert) {
			Certificate = cert;
			Finished = false;
			Result = null;
		}

        /// <summary>
        /// メソッド
        /// </summary>
        /// <param name="result"></param>
		public void FinishWithResult(CertRevocationCheckResult result) {
			// Result is assigned before Finished is raised. A null result still marks the check as
			// finished.
			Result = result;
			Finished = true;
		}

	}
}
