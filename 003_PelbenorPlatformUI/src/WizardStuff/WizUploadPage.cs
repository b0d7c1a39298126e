/*
 * Wizard page that uploads data: GetContent creates one progress form, and that form's Shown event
 * starts StartUpload. For each transformer in WizardSelections.Transformers, StartUpload loads
 * entities from V3 and passes them to a single EntitySender, which sends them through the session.
 * The sender's log events go straight to the progress form. The sender's DisablePUT comes from the
 * selections that the mode page filled in. Cancellation, errors and the finished flag behave as on
 * the import page: the flag gates closing and moving next, and moving back is always refused.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Common.HelpLib;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI.WizardStuff
{
	/// <summary>
	/// Constains functionality for a upload page in the wizard that uploads data to V3
	/// </summary>
	class WizUploadPage : IPage
	{
		private WizardSelections _wizSelections;
		private IFlowControl _flowCtrl;
		private frmUploadProgress _progressForm;
		/// <summary>
		/// Set only in StartUpload's finally block, so it becomes true after success, failure or
		/// cancel alike.
		/// </summary>
		private bool _isUploadFinished = false;
		private CancellationTokenSource _cancelSrc;

		#region Properties

		public int Index { get; set; }

		public string Name { get { return "Opplasting"; } }

		public string Description
		{
			get
			{
				if (_wizSelections?.SelectedCompany == null)
				{
					return "Valgt register blir lastet opp til Alridor";
				}
                return "Valgt register blir lastet opp til Alridor selskap " + _wizSelections.SelectedCompany.Name;
				
			}
		}

		#endregion

		#region Constructor
		public WizUploadPage(WizardSelections wizSelections)
		{
			_wizSelections = wizSelections;
		}
		#endregion


		#region IPage members
		public void AttachFlowControl(IFlowControl flowControl)
		{
			_flowCtrl = flowControl;
		}

		public void Close()
		{
			_progressForm?.Close();
		}

		public IPageContent GetContent()
		{
			if (_progressForm == null)
			{
				_progressForm = new frmUploadProgress();
				_progressForm.DisableCloseButton = true;
				_progressForm.CancelRequested += new EventHandler(_progressForm_CancelRequested);
				_progressForm.Shown += _progressForm_Shown;
			}
			return _progressForm;
		}

		/// <summary>
		/// This is async void because it is an event handler; StartUpload catches its own
		/// exceptions. DoEvents lets the form paint first.
		/// </summary>
		private async void _progressForm_Shown(object sender, EventArgs e)
		{
			System.Windows.Forms.Application.DoEvents();
			await StartUpload();
		}

		private async Task StartUpload()
		{
			try
			{
				_progressForm.StartShowProgress("Starter opplasting..");
				if (_wizSelections == null)
				{
					throw new Exception("Kunne ikke hente statusobjekt for vegviser");
				}
				if (_wizSelections.Transformers.IsNullOrEmplty())
				{
					throw new Exception("Ingen register valgt for opplasting");
				}
				_cancelSrc = new CancellationTokenSource();
				EntitySender sender = new EntitySender();
				// This is true when the user chose to send only new entities on the mode page.
				sender.DisablePUT = _wizSelections.DisablePUT;
				sender.LogElementAdded += new EventHandler<LogElementsChangedEventArgs>(_progressForm.EntitySender_LogElementAdded);
				// Lets the form redraw before the loop starts.
				System.Windows.Forms.Application.DoEvents();
				foreach (var transformer in _wizSelections.Transformers)
				{
					// Checked before the cancel test, so such a transformer aborts the whole run
					// through the catch block, after any earlier transformers in the list have
					// already been sent.
					if (transformer is IV3NumberSeriesEntityTransformer)
					{
						throw new NotSupportedException("Numberseries entities not supported");
					}
					if (_cancelSrc.IsCancellationRequested)
					{
						break;
					}

					IList entities = null;
					// Progress-reporting transformers report their own progress and receive the
					// cancel token. The others get a fixed 0% status line and no token.
					IProgressReportingEntityTansformer t = transformer as IProgressReportingEntityTansformer;
					if (t != null)
					{
						// Removing the handler before adding it keeps at most one subscription on
						// this transformer instance, even if this code runs again for it.
						t.TransformProgressChanged -= ProgressTransformer_TransformProgressChanged;
						t.TransformProgressChanged += ProgressTransformer_TransformProgressChanged;
						entities = await t.LoadFromV3(null, _wizSelections.Session, _cancelSrc.Token);
					}
					else
					{
						_progressForm.UpdateProgress(0, "Bygger modeller for " + transformer.EntityDisplayName.ToLower());
						entities = await transformer.LoadFromV3(null, _wizSelections.Session);
					}
					// Awaited for each transformer, so transformers are sent one after another in
					// list order.
					await sender.SendToPlatform(_wizSelections.Session, entities, transformer, _cancelSrc.Token);
				}
				// Unlike the import page, there is no zero-count message; only a cancel changes
				// the final text.
				_progressForm.SetProgressFinished(_cancelSrc.IsCancellationRequested ? "Opplasting avbrutt" : "Opplasting fullført" );
			}
			catch (Exception e)
			{
				_progressForm.SetProgressFinished("Opplasting feilet. " + e.GetRootMessage());
				System.Windows.Forms.MessageBox.Show("Feil oppstod: " + e.GetRootMessage(), "Feil under opplasting", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
			finally
			{
				// Lets the page be closed or left even after an error.
				_isUploadFinished = true;
			}
		}

		private void ProgressTransformer_TransformProgressChanged(object sender, TransformProgressEventArgs e)
		{
			_progressForm.UpdateProgress(e.Progress, e.CurrentOperation);
		}

		private async Task UploadRegister(IV3EntityTransformer transformer)
		{
			_progressForm.StartShowProgress("Bygger modeller for " + transformer.EntityName);
			await transformer.LoadFromV3(null, _wizSelections.Session);

		}

		private void _progressForm_CancelRequested(object sender, EventArgs e)
		{
			_cancelSrc?.Cancel();
		}

		public void Hide()
		{
			_progressForm.Hide();
		}

		#endregion

		#region IPageValidation members

		/// <summary>
		/// While the upload runs, this shows a warning and blocks closing.
		/// </summary>
		public bool ValidateClose()
		{
			if (_isUploadFinished)
				return true;
			System.Windows.Forms.MessageBox.Show("Kan ikke avslutte. Opplasting pågår", "Opplasting pågår", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			return false;
		}

		public bool ValidateMoveNext()
		{
			if (_isUploadFinished)
				return true;
			System.Windows.Forms.MessageBox.Show("Kan ikke gå til neste side. Opplasting pågår", "Opplasting pågår", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			return false;
		}

		public bool ValidateMovePrevious()
		{
			// Always refuses, so this page can never be left backwards.
			return false;
		}
		#endregion
	}
}
