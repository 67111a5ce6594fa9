using System.Collections.Generic;
using System.IO;
using FrameS;
using Dorlenia;

namespace Dalvatro
{
	// implements Dalvatro 2D procedure player to load a procedure
	public class Procedure2dPlayerBridge:AbstractPlayerBridge
	{
		/// <summary>
		/// Builds the load in sequence: renew the login, download media, decrypt files if
		/// encryption is on, mark the procedure available, read the XML, then parse it.
		/// </summary>
		public override CoroutineProvider<DorleniaAnimation> GetProcedureLoader(ProcedureInfo procedureInfo, ObjectSystemFacade objectSystem, DatasheetData datasheet = null)
		{
			// Cleared on each load so warnings from an earlier procedure do not carry over.
			ignoredErrorsList.Clear();

			SerialCoroutineProvider<DorleniaAnimation> sq = new SerialCoroutineProvider<DorleniaAnimation>(); // sequential worker

			// before reading some xml or downloading procedures, it is necessary to ask login renewal
			sq.AddChildCoroutine(new LoginRequest(""));

			sq.AddChildCoroutine(new MultimediaDownloader(new BasicContentProvider<List<string>>(procedureInfo.used2DMedias)));

			if(ConfigurationManager.useEncryption)
			{
				// Runs up to four decryptions at once. A failed decryption becomes an ignored
				// warning and does not stop the load.
				ParallelCoroutine pc = new ParallelCoroutine(4);
				pc.ignoreChildFailure = true;

				foreach(var multimediaFile in procedureInfo.used2DMedias)
				{
					// Images are skipped by the decryption step.
					if (!MultimediaTypeUtils.IsFileOfType(multimediaFile, MultimediaType.IMAGE))
					{
						var decryptedFile = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, multimediaFile);
						var tempEncryptedFile = Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, multimediaFile);

						BaseCoroutine decryptCoroutine = new Dorlenia.HTTP.DecryptFileThread(decryptedFile, tempEncryptedFile);
						decryptCoroutine.canIgnoreFailureAsChild = true;
						decryptCoroutine.failureEvent += (int errorCode, string errorMsg) => {
							ignoredErrorsList.Add($"file '{multimediaFile}' unavailable");
						};
						pc.AddChildCoroutine(decryptCoroutine);
					}
				}

				// Weight 90 gives decryption most of the reported progress.
				pc.SetWeight(90);

				sq.AddChildCoroutine(pc);
			}

			sq.AddChildCoroutine(new DelegateThread(() => {
				// save on stat as soon as first procedure is available
				LazyCreateSingleton<StatusHolder>.instance.SetProcedureAvailabilityAndSaveIfNeeded(procedureInfo);
			}, 0f));

			// extract file of procedure xml
			// parse xml and return
			CoroutineProvider<string> procedureReader = new ReadTextFileThread(procedureInfo.localFilePath);

			sq.AddChildCoroutine(procedureReader);

			// Runs after the reader, so its content is already available when parsing starts.
			sq.AddChildCoroutineProvider(new DelegateProviderThread<DorleniaAnimation>(() => {
				return ProceduresParser.DeserializeProcedureByType(procedureInfo.procedureFileName, procedureReader.GetContent(), objectSystem);
			}));

			return sq;
		}

		public override void FreeProcedureAssets()
		{
			// nothing to release here
		}
	}
}
