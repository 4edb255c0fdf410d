/*
 * Runs AVR card read and write jobs as a CardsOperationThread by building an ordered list of
 * actions from the form's Specification and passing it to DoActions. The actions cover CPU flash,
 * internal EEPROM, and external EEPROM, which is reached through a loader that is first written
 * into flash. If any action fails to be queued, control jumps past DoActions, so a partly built
 * list never runs. When a job does not succeed, the progress state is set under a lock on
 * FormInterface to canceled or failed, chosen by IsCanceled.
 */
using System;
using System.Diagnostics;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport.Interop;
using W = System.Windows.Forms;

namespace TiProgApp.ModeForms.Cards.AVR
{
    /*** AVROperationThread ***/
    public class AVROperationThread : CardsOperationThread
    {
#region Properties

        /// <summary>
        /// Narrows the base m_formInterface to the AVR interface. The constructor accepts only that
        /// type, so the cast holds as long as the base keeps the object it was given.
        /// </summary>
        protected AVRCardsFormInterface FormInterface { [DebuggerStepThrough] get { return (AVRCardsFormInterface) m_formInterface; } }

#endregion Properties

#region Methods

        public AVROperationThread (AVRCardsFormInterface formInterface) : base (formInterface)
        {
        }


        /// <summary>
        /// isSuccess becomes true only when DoActions runs and returns true. Every other path,
        /// including a refused permission or a failed path check, ends in the closing block, which
        /// reports canceled or read failed.
        /// </summary>
        protected override void ReadCard ()
        {
            using (new SscContextTracer (Program.Tracer))
            {
                bool isSuccess = false;

                bool performRead = true;
                // Reading external EEPROM first writes a loader over the CPU flash, so the user
                // must approve erasing the CPU. Any answer other than OK skips all work.
                if ( FormInterface.Specification.ReadExtEE)
                {
                    var permissionResult = AskPermissionToEraseCpu ();
                    if (permissionResult != W.DialogResult.OK)
                    {
                        performRead = false;
                    }
                }

                if (performRead)
                {
                    // After Cancel, isSuccess is still false, so the closing block picks the state
                    // from IsCanceled.
                    if (!ReadCard_CheckFilePaths ())
                    {
                        Cancel ();
                    }
                    else
                    {
                        // The label sits inside this using block, so the list is disposed whether
                        // DoActions ran or a goto skipped it.
                        using ( var actions = new ListOfActions ())
                        {
                            // Формируем последовательность действий.
                            if ( FormInterface.Specification.ReadFlash 
                              && !SubmitReadAction ( actions, Action.TypeOfAction.Read_Flash, ProgressData.TypeOfUIState.Running_Reading_Flash,
                                                     DeviceOfCPU, FormInterface.Specification.ReadFilePath_Flash, MemoryType.Flash))
                            {
                                goto completeActionsSubmission;
                            }

                            if ( FormInterface.Specification.ReadIntEE
                              && !SubmitReadAction ( actions, Action.TypeOfAction.Read_IntEE, ProgressData.TypeOfUIState.Running_Reading_IntEE,
                                                     DeviceOfCPU, FormInterface.Specification.ReadFilePath_IntEE, MemoryType.Eeprom))
                            {
                                goto completeActionsSubmission;
                            }

                            // The flash and internal EEPROM reads are queued before the loader
                            // write, which passes true in the erase position, so they capture the
                            // CPU contents before the loader replaces them. The external read then
                            // targets DeviceOfExtEE rather than DeviceOfCPU.
                            if ( FormInterface.Specification.ReadExtEE)
                            {
                                //
                                //  ЗАПИСЬ ЗАГРУЗЧИКА
                                //
                                if ( !SubmitWriteAction ( actions, Action.TypeOfAction.Write_Flash, ProgressData.TypeOfUIState.Running_Writing_Flash_LoaderOfExtEE,
                                                       DeviceOfCPU, FormInterface.Specification.FilePathOfLoaderOfExtEE, MemoryType.Flash, true,
                                                       Program.Config.Programming_VerifyBlocks))
                                {
                                    goto completeActionsSubmission;
                                }

                                //
                                //  ЧТЕНИЕ ВНЕШНЕЙ ПАМЯТИ
                                //
                                if ( !SubmitReadAction ( actions, Action.TypeOfAction.Read_ExtEE, ProgressData.TypeOfUIState.Running_Reading_ExtEE, 
                                                      DeviceOfExtEE, FormInterface.Specification.ReadFilePath_ExtEE, MemoryType.Eeprom))
                                {
                                    goto completeActionsSubmission;
                                }
                            }
                            // This marker action is queued last with a zero argument, so the
                            // Stopped_ReadOK state comes after every read in the list.
                            actions.Add ( new Action (Action.TypeOfAction.None, ProgressData.TypeOfUIState.Stopped_ReadOK, 0u));

                            // Выполняем прогу.
                            isSuccess = DoActions (actions);


                            // Every failed submission jumps here, past DoActions, leaving
                            // isSuccess false.
                            completeActionsSubmission:
                            ;
                        }
                    }
                }

                if (!isSuccess)
                {
                    // The state write is made while holding the FormInterface monitor, as in
                    // WriteCard.
                    lock (FormInterface)
                    {
                        FormInterface.Progress.State = IsCanceled ()  ?  ProgressData.TypeOfUIState.Stopped_Canceled
                                                                      :  ProgressData.TypeOfUIState.Stopped_ReadFailed;
                    }
                }
            }
        }


        /// <summary>
        /// The base checks run first. This override adds only the internal EEPROM path, and it runs
        /// before any action is queued, so a path chosen here is the one SubmitReadAction receives.
        /// </summary>
        protected override bool ReadCard_CheckFilePaths()
        {
            if ( !base.ReadCard_CheckFilePaths ()) return false;

            // An empty path means no file is chosen yet. The dialog opens with that empty path as
            // its start. A null result fails the check, and any other result is stored back in
            // Specification.
            if ( FormInterface.Specification.ReadIntEE && FormInterface.Specification.ReadFilePath_IntEE.Length == 0)
            {
                var filePath = FormInterface.ShowFileDialog ( false, Resources.text_OpenFileDialog_TitleIntEE,
                                                              Resources.text_FileDialog_Filter_CardsEE, FormInterface.Specification.ReadFilePath_IntEE);
                if ( filePath == null)      return false;
                FormInterface.Specification.ReadFilePath_IntEE = filePath;
            }

            return true;
        }


        /// <summary>
        /// No permission dialog is shown here. External EEPROM and flash are queued only when their
        /// flag is set and their path is non-empty, and they are skipped silently otherwise.
        /// </summary>
        protected override void WriteCard()
        {
            using (new SscContextTracer (Program.Tracer))
            {
                bool isSuccess = false;

                bool tryWriteExtEE = FormInterface.Specification.WriteExtEE;
                bool tryWriteFlash = FormInterface.Specification.WriteFlash;
                bool tryWriteIntEE = FormInterface.Specification.WriteIntEE;

                using (var actions = new ListOfActions())
                {
                    // External EEPROM goes first because it needs the loader in flash. The loader
                    // is written with erase true, then the image is written through DeviceOfExtEE
                    // with erase false.
                    if (tryWriteExtEE && FormInterface.Specification.WriteFilePath_ExtEE.Length > 0)
                    {
                        if (!SubmitWriteAction(
                            actions, Action.TypeOfAction.Write_Flash,
                            ProgressData.TypeOfUIState.Running_Writing_Flash_LoaderOfExtEE,
                            DeviceOfCPU, FormInterface.Specification.FilePathOfLoaderOfExtEE, MemoryType.Flash, true,
                            Program.Config.Programming_VerifyBlocks))
                        {
                            goto completeActionsSubmission;
                        }
                        if (!SubmitWriteAction(
                            actions, Action.TypeOfAction.Write_ExtEE, ProgressData.TypeOfUIState.Running_Writing_ExtEE,
                            DeviceOfExtEE, FormInterface.Specification.WriteFilePath_ExtEE, MemoryType.Eeprom, false,
                            Program.Config.Programming_VerifyBlocks))
                        {
                            goto completeActionsSubmission;
                        }
                    }

                    // This flag tells the next CPU write whether it must erase. With both flash
                    // and internal EEPROM selected, flash gets true and EEPROM gets false. With
                    // only internal EEPROM selected, EEPROM gets true. A user flash image written
                    // here replaces any loader written above.
                    bool eraseBeforeWrite = true;

                    if (tryWriteFlash && FormInterface.Specification.WriteFilePath_Flash.Length > 0)
                    {
                        if (!SubmitWriteAction(
                            actions, Action.TypeOfAction.Write_Flash, ProgressData.TypeOfUIState.Running_Writing_Flash_User,
                            DeviceOfCPU, FormInterface.Specification.WriteFilePath_Flash, MemoryType.Flash, eraseBeforeWrite,
                            Program.Config.Programming_VerifyBlocks))
                        {
                            goto completeActionsSubmission;
                        }

                        eraseBeforeWrite = false;   //  Ибо первый раз уже "стирали".
                    }

                    if (tryWriteIntEE && !SubmitWriteAction(
                        actions, Action.TypeOfAction.Write_IntEE, ProgressData.TypeOfUIState.Running_Writing_IntEE,
                        DeviceOfCPU, FormInterface.Specification.WriteFilePath_IntEE, MemoryType.Eeprom, eraseBeforeWrite,
                        Program.Config.Programming_VerifyBlocks))
                    {
                        goto completeActionsSubmission;
                    }

                    // The final marker carries Stopped_WriteOK, so success is reported only after
                    // all queued writes.
                    actions.Add(new Action(Action.TypeOfAction.None, ProgressData.TypeOfUIState.Stopped_WriteOK, 0u));

                    // Выполнение списка действий.
                    isSuccess = DoActions(actions);


                    completeActionsSubmission:
                    ;
                }


                // A failed submission, a failed DoActions, or a cancel all end here. IsCanceled
                // separates the canceled state from the write-failed state.
                if (!isSuccess)
                {
                    lock (FormInterface)
                    {
                        FormInterface.Progress.State = IsCanceled()
                                                           ? ProgressData.TypeOfUIState.Stopped_Canceled
                                                           : ProgressData.TypeOfUIState.Stopped_WriteFailed;
                    }
                }
            }
        }

#endregion Methods
    }
}
