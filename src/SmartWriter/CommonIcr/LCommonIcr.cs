/*
 * Static front end that keeps one shared recognition adapter for the process and persists engine
 * settings in the registry. StartEngine creates the adapter once, reads the cumulative-training
 * flag, and applies a training reset left pending by an earlier call. Recognize then routes each
 * document to training or recognition according to its activity tag. A training reset is marked in
 * the registry as done, or as delayed while the engine is running. The last-trained time is stored
 * there as text, and IsTrained is derived from it. Query methods build a temporary adapter when no
 * engine has been started, while Recognize needs StartEngine first.
 */
using System;
using System.IO;

namespace Calbelia.Pen.CommonIcr
{
	using Calbelia.Pen.Document;
	using Calbelia.Pen.Utils;

    public sealed class LCommonIcr
    {
        /// <summary>
        /// Null until StartEngine runs, and set back to null by StopEngine.
        /// </summary>
        private static IcrAdapter m_icr = null;
        /// <summary>
        /// Read at StartEngine; when false, each training run first discards the previous training
        /// set.
        /// </summary>
        private static bool m_trainingIsCumulative = false;

        ////
        // StartEngine
        ////
        // use this function to start an available icr software component.
        //
        // parameters
        //
        // RETURN VALUE
        // true    : if a software component has been made available & engine started
        // false   : if not
        ////
        static public bool StartEngine()
        {
            bool bRet = false;
            // A second call while an engine exists returns false without restarting it.
            if (m_icr == null)
            {
                // reads registry
                LRegManager.RegValue regValue = new LRegManager.RegValue();
                LRegManager.GetSetValue(LRegManager.RegEnum.ICR_TRAININGISCUMULATIVE,
                    LRegManager.RegOpEnum.MODEREAD, ref regValue);
                m_trainingIsCumulative = (regValue.dw != 0);

                m_icr = IcrFactory.Create();

                // check if a delayed training reset is pending
                LRegManager.GetSetValue(LRegManager.RegEnum.ICR_DISABLETRAINING,
                    LRegManager.RegOpEnum.MODEREAD, ref regValue);
                // This runs after m_icr is assigned and before the engine is started, so
                // DisableTraining takes its m_icr branch and tests IsRunning.
                if (regValue.dw == (int)IcrConst.DisableTrainingEnum.DELAYED)
                    DisableTraining();

                // start engine
                bRet = m_icr.StartEngine();
            }
            return bRet;
        }

        /// <summary>
        /// Clearing m_icr lets the next StartEngine create a new adapter and re-read the registry
        /// settings.
        /// </summary>
        public static void StopEngine()
        {
            if (m_icr != null)
            {
                m_icr.StopEngine();
                m_icr = null;
            }
        }

        public static bool IsRunning()
        {
            bool bRet = false;
            if (m_icr != null)
            {
                bRet = m_icr.IsRunning();
            }
            return bRet;
        }

        public static string EngineId
        {
            get
            {
                string id;
                if (m_icr != null)
                {
                    id = m_icr.Id;
                }
                else
                {
                    // Without a started engine, a temporary adapter is built only to read its Id;
                    // its constructor still reads the registry.
                    IcrAdapter icr = IcrFactory.Create();
                    id = icr.Id;
                }
                return id;
            }
        }

        public static string EngineVersion
        {
            get
            {
                string version;
                if (m_icr != null)
                {
                    version = m_icr.Version;
                }
                else
                {
                    IcrAdapter icr = IcrFactory.Create();
                    version = icr.Version;
                }
                return version;
            }
        }

        /// <summary>
        /// Returns false when no engine is started, or when a training document meets a
        /// non-trainable engine. Recognition always reports true, whatever text it produced.
        /// </summary>
        public static bool Recognize(ref LDocument doc)
        {
            bool bValue = false;
            if (m_icr != null)
            {
                switch (doc.EditableEmbeddedTags.Activity)
                {
                    case LEditableEmbeddedTags.ActivityEnum.Train:
                        {
                            // be sure the engine is trainable (digital only)
                            if (m_icr.IsTrainable())
                            {
                                // reset training set ?
                                if (!m_trainingIsCumulative)
                                {
                                    // reset training set
                                    m_icr.DisableTraining();
                                }

                                // do training
                                bValue = m_icr.Train(ref doc);
                                // The timestamp is written only on success, so IsTrained keeps its
                                // previous answer after a failed run.
                                if (bValue)
                                {
                                    // update last trained
                                    SetLastTrainedDateTime(DateTime.Now);
                                }
                            }
                        }
                        break;

                    // Any activity other than Train is handled as recognition.
                    default:
                    case LEditableEmbeddedTags.ActivityEnum.Recognize:
                        {
                            // let' go icr recognition
                            m_icr.Recognize(ref doc);
                            bValue = true;
                        }
                        break;
                }
            }

            return bValue;
        }

        public static bool IsTrainable()
        {
            bool bValue = false;
            if (m_icr != null)
            {
                bValue = m_icr.IsTrainable();
            }
            else
            {
                // instantiate a new engine
                IcrAdapter icr = IcrFactory.Create();
                bValue = icr.IsTrainable();
            }
            return bValue;
        }

        public static bool IsTrained()
        {
            // Uses the registry timestamp rather than the adapter's state. MinValue means never
            // trained, reset, or unreadable.
            return (GetLastTrainedDateTime() != System.DateTime.MinValue);
        }

        /// <summary>
        /// If the shared engine is running, only the DELAYED marker is written, and the next
        /// StartEngine acts on it. Otherwise the adapter's training is disabled, DONE is written,
        /// and the pen file is deleted, ignoring any delete error. The last-trained time is reset
        /// to MinValue on every path, including the delayed one.
        /// </summary>
        public static void DisableTraining()
        {
            LRegManager.RegValue regvalDisableTraining = new LRegManager.RegValue();
            if (m_icr != null)
            {
                if (!m_icr.IsRunning())
                {
                    m_icr.DisableTraining();
                    regvalDisableTraining.dw = (int)IcrConst.DisableTrainingEnum.DONE;
                    LRegManager.GetSetValue(LRegManager.RegEnum.ICR_DISABLETRAINING,
                        LRegManager.RegOpEnum.MODEWRITE, ref regvalDisableTraining);

                    // remove pen file
                    if (File.Exists(TrainingPenFileName))
                    {
                        try
                        {
                            File.Delete(TrainingPenFileName);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    regvalDisableTraining.dw = (int)IcrConst.DisableTrainingEnum.DELAYED;
                    LRegManager.GetSetValue(LRegManager.RegEnum.ICR_DISABLETRAINING,
                        LRegManager.RegOpEnum.MODEWRITE, ref regvalDisableTraining);
                }
            }
            else
            {
                // instantiate a new engine
                IcrAdapter icr = IcrFactory.Create();
                icr.DisableTraining();
                regvalDisableTraining.dw = (int)IcrConst.DisableTrainingEnum.DONE;
                LRegManager.GetSetValue(LRegManager.RegEnum.ICR_DISABLETRAINING,
                    LRegManager.RegOpEnum.MODEWRITE, ref regvalDisableTraining);

                // remove pen file
                if (File.Exists(TrainingPenFileName))
                {
                    try
                    {
                        File.Delete(TrainingPenFileName);
                    }
                    catch
                    {
                    }
                }
            }

            // update last trained
            SetLastTrainedDateTime(DateTime.MinValue);
        }

        private static string TrainingPenFileName
        {
            get
            {
                // The special folder path is followed directly by "Training.pen", with no
                // separator inserted.
                string filepath = String.Format("{0}{1}{2}", LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.COMMONREGFILE), "Training", ".pen");
                return filepath;
            }
        }

        /// <summary>
        /// Write and read both use "G" with LResManager.InternalFormat, so a stored value parses
        /// back. Any read or parse failure returns MinValue.
        /// </summary>
        public static DateTime GetLastTrainedDateTime()
        {
            DateTime timeTrained = System.DateTime.MinValue;
            try
            {
                LRegManager.RegValue regvalTrainedDatetime = new LRegManager.RegValue();
                LRegManager.GetSetValue(LRegManager.RegEnum.TRAININGDATETIME,
                    LRegManager.RegOpEnum.MODEREAD, ref regvalTrainedDatetime);
                timeTrained = System.DateTime.ParseExact(regvalTrainedDatetime.sz, "G", LResManager.InternalFormat);
            }
            catch
            {
            }
            return timeTrained;
        }

        internal static void SetLastTrainedDateTime(DateTime lastTrained)
        {
            LRegManager.RegValue regvalTrainedDatetime = new LRegManager.RegValue();
            // DisableTraining passes MinValue here, which GetLastTrainedDateTime later reads back
            // as "not trained".
            regvalTrainedDatetime.sz = lastTrained.ToString("G", LResManager.InternalFormat);
            LRegManager.GetSetValue(LRegManager.RegEnum.TRAININGDATETIME,
                LRegManager.RegOpEnum.MODEWRITE, ref regvalTrainedDatetime);
        }

        /// <summary>
        /// The registry is written first, so an adapter constructed later also picks up the
        /// language. A running engine is updated directly.
        /// </summary>
        public static void SetCharSetLanguage(IcrConst.CharSetLanguageEnum charSetLang)
        {
            LRegManager.RegValue regvalCharSetLang = new LRegManager.RegValue();
            regvalCharSetLang.dw = System.Convert.ToInt32(charSetLang);
            LRegManager.GetSetValue(
                LRegManager.RegEnum.ICR_EXTENDED_CHARSET,
                LRegManager.RegOpEnum.MODEWRITE,
                ref regvalCharSetLang);
            // update engine
            if (m_icr != null)
            {
                m_icr.ExtendedCharSetLanguage = charSetLang;
            }
        }

        public static IcrConst.CharSetLanguageEnum GetCharSetLanguage()
        {
            // Reads the registry rather than the engine. Any exception leaves the Latin default.
            IcrConst.CharSetLanguageEnum charSetLang = IcrConst.CharSetLanguageEnum.CharSetLatinLanguages;
            try
            {
                // reads registry
                LRegManager.RegValue regvalCharSetLang = new LRegManager.RegValue();
                LRegManager.GetSetValue(
                    LRegManager.RegEnum.ICR_EXTENDED_CHARSET,
                    LRegManager.RegOpEnum.MODEREAD,
                    ref regvalCharSetLang);
                charSetLang = (IcrConst.CharSetLanguageEnum)regvalCharSetLang.dw;
            }
            catch
            {
            }
            return charSetLang;
        }
    } // class LCommonIcr
} // Calbelia.Pen.CommonIcr
