namespace WELNEVEL.NAVIS.Plugins.GpsPlugin {
    using WELNEVEL.SystemEx.Localization;
    
    /// <summary>
    ///   Trida key pro prekladovou tabulku
    /// </summary>
    public class TH : ATranslator<TH> {

        /// <summary>
        /// Identifikacni retezce plugin
        /// </summary>
        public const string TITLE = "plugin_title";

        /// <summary>
        /// Description kalibracni konstanty
        /// </summary>
        public const string PD_CALIBRATION = "property_calibration_description";
        /// <summary>
        /// Kalibracni konstantz
        /// </summary>
        public const string P_CALIBRATION = "property_calibration";
        /// <summary>
        /// Poze krizkem osa X
        /// </summary>
        public const string P_CALIBRATION_X = "property_calibration_x";
        /// <summary>
        /// Popis pozice anteny krizkem, osa X
        /// </summary>
        public const string PD_CALIBRATION_X = "property_calibration_x_description";
        /// <summary>
        /// Poze krizkem osa Y
        /// </summary>
        public const string P_CALIBRATION_Y = "property_calibration_y";
        /// <summary>
        /// Popis pozice anteny krizkem, osa Y
        /// </summary>
        public const string PD_CALIBRATION_Y = "property_calibration_y_description";
        /// <summary>
        /// Poze krizkem osa Z
        /// </summary>
        public const string P_CALIBRATION_Z = "property_calibration_z";
        /// <summary>
        /// Popis pozice anteny krizkem, osa Z
        /// </summary>
        public const string PD_CALIBRATION_Z = "property_calibration_z_description";

        /// <summary>
        /// Pozize vyhlazeni z GPS
        /// </summary>
        public const string P_POSITIONSMOOTHING = "position_smoothing";
        /// <summary>
        /// Popisek k vyhlazeni z GPS
        /// </summary>
        public const string PD_POSITIONSMOOTHING = "pd_positionsmoothing";

        /// <summary>
        /// Titulek Status okna GPS
        /// </summary>
        public const string GPSSQ_TITLE = "gpssq_title";
        /// <summary>
        /// Quality value
        /// </summary>
        public const string L_GPSSQ_QUALITY = "gpssq_quality";

        /// <summary>
        /// Fix banka, prvni radek
        /// </summary>
        public const string C_FIX = "C_FIX";
        /// <summary>
        /// Fix banka, prvni radek sloupce 2
        /// </summary>
        public const string C_MODE = "C_MODE";
        /// <summary>
        /// Fix banka, druhej radek
        /// </summary>
        public const string C_FIX_MODE = "C_FIX_MODE";
        /// <summary>
        /// PDOP banka - prvni radek
        /// </summary>
        public const string C_PDOP = "C_PDOP";
        /// <summary>
        /// HDOP banka - prvni radek
        /// </summary>
        public const string C_HDOP = "C_HDOP";
        /// <summary>
        /// VDOP banka - prvni radek
        /// </summary>
        public const string C_VDOP = "C_VDOP";
        /// <summary>
        /// Restart gps button
        /// </summary>
        public const string C_GPS_RESTART = "C_GPS_RESTART";

        /// <summary>
        /// NMEA status title
        /// </summary>
        public const string NMEA_TITLE = "nmea_title";

        /// <summary>
        /// Ribbon save blackbox button
        /// </summary>
        public const string RB_SAVE_BLACKBOX = "ribbon_button_save_blackbox";
        /// <summary>
        /// Ribbon save blackbox button
        /// </summary>
        public const string RB_SAVE_BLACKBOX_TT = "ribbon_button_save_blackbox_tt";

        /// <summary>
        /// Mapi mail nepovedlo se poslat
        /// </summary>
        public const string M_MAPI_SENDMAIL_FAILED = "M_MAPI_SENDMAIL_FAILED";
        /// <summary>
        /// MAPI error
        /// </summary>
        public const string E_MAPI_ = "E_MAPI_";

        /// <summary>
        /// Bank source
        /// </summary>
        public const string C_SOURCE = "C_SOURCE";
        /// <summary>
        /// Com port speed bank
        /// </summary>
        public const string C_SPEED = "C_SPEED";
        /// <summary>
        /// Com port data bits bank
        /// </summary>
        public const string C_DATA_BITS = "C_DATA_BITS";
        /// <summary>
        /// Com port stop bits
        /// </summary>
        public const string C_STOP_BITS = "C_STOP_BITS";
        /// <summary>
        /// Com port parity bits
        /// </summary>
        public const string C_PARITY = "C_PARITY";
        /// <summary>
        /// Com port detec button
        /// </summary>
        public const string C_DETECT = "C_DETECT";
        /// <summary>
        /// Cancel button
        /// </summary>
        public const string C_CANCEL = "C_CANCEL";
        /// <summary>
        /// Pridat do fronty button
        /// </summary>
        public const string C_BUTTON_ADD = "C_BUTTON_ADD";
        /// <summary>
        /// Odebrat z fronty
        /// </summary>
        public const string C_BUTTON_REMOVE = "C_BUTTON_REMOVE";
        /// <summary>
        /// Odebrat vsechy z fronty
        /// </summary>
        public const string C_BUTTON_REMOVE_ALL = "C_BUTTON_REMOVE_ALL";
        /// <summary>
        /// Je obsazeno
        /// </summary>
        public const string T_IS_BUSY = "T_IS_BUSY";
        /// <summary>
        /// Pouzivat check 
        /// </summary>
        public const string C_USE = "C_USE";
        /// <summary>
        /// Sloupec source
        /// </summary>
        public const string C_NAME = "C_NAME";
        /// <summary>
        /// GPS 
        /// </summary>
        public const string C_GPS = "C_GPS";
        /// <summary>
        /// AIS
        /// </summary>
        public const string C_AIS = "C_AIS";
        /// <summary>
        /// Autopilot
        /// </summary>
        public const string C_AUTOPILOT = "C_AUTOPILOT";
        /// <summary>
        /// GNSS
        /// </summary>
        public const string C_GNSS = "C_GNSS";
        /// <summary>
        /// Pokrocile 
        /// </summary>
        public const string C_ADVANCE = "C_ADVANCE";
        /// <summary>
        /// Checksum
        /// </summary>
        public const string C_CHECKSUM = "C_CHECKSUM";
        /// <summary>
        /// Timeout
        /// </summary>
        public const string C_TIMEOUT = "C_TIMEOUT";
        /// <summary>
        /// Kalibrace polohy anteny
        /// </summary>
        public const string C_ANTENA_POSITION_CALIBRATION = "C_ANTENA_POSITION_CALIBRATION";
        /// <summary>
        /// Black box
        /// </summary>
        public const string C_BLACK_BOX_LOOP = "C_BLACK_BOX_LOOP";
        /// <summary>
        /// Overit checksum nmeavet z vstupu
        /// </summary>
        public const string C_VERIFY_NMEA= "C_VERIFY_NMEA";
        /// <summary>
        /// Osa x
        /// </summary>
        public const string C_X = "C_X";
        /// <summary>
        /// Osa y
        /// </summary>
        public const string C_Y = "C_Y";
        /// <summary>
        /// Osa z
        /// </summary>
        public const string C_Z = "C_Z";

        /// <summary>
        /// UI message, gps neni connectnuty
        /// </summary>
        public const string GPS_NOT_CONNECTED = "GpsNotConnected";
        /// <summary>
        /// Message box
        /// </summary>
        public const string START_GPS_ON_PORT = "StartGpsOnPort";
        /// <summary>
        /// Message box : Disconnect
        /// </summary>
        public const string M_DISCONNECT = "M_DISCONNECT";
        /// <summary>
        /// Message box : Warning
        /// </summary>
        public const string M_WARNING = "M_WARNING";
        /// <summary>
        /// Question opusteni procedury detekce
        /// </summary>
        public const string Q_CANCEL_DETECTION = "Q_CANCEL_DETECTION";
        /// <summary>
        /// Caption chyba
        /// </summary>
        public const string ErrorOpen = "ErrorOpen";

        /// <summary>
        /// Titulek save window
        /// </summary>
        public const string BLACK_BOX_SAVE_WINDOW_TITLE = "BLACK_BOX_SAVE_WINDOW_TITLE";
        /// <summary>
        /// Info text pred ulozenim
        /// </summary>
        public const string C_BLACKBOX_SAVED = "C_BLACKBOX_SAVED";
        /// <summary>
        /// Secion note label
        /// </summary>
        public const string C_NOTE = "C_NOTE";
        /// <summary>
        /// Secion Description label
        /// </summary>
        public const string C_DESCRIPTION = "C_DESCRIPTION";
        /// <summary>
        /// Secion email to label
        /// </summary>
        public const string C_EMAIL_TO = "C_EMAIL_TO";
        /// <summary>
        /// Save as button
        /// </summary>
        public const string C_SAVE_AS = "C_SAVE_AS";
        /// <summary>
        /// Save as button TT
        /// </summary>
        public const string H_SAVE_AS = "H_SAVE_AS";
        /// <summary>
        /// Save button
        /// </summary>
        public const string C_SAVE = "C_SAVE";
        /// <summary>
        /// Cancel button
        /// </summary>
        public const string C_CANCEL2 = "C_CANCEL2";
        /// <summary>
        /// Send To button
        /// </summary>
        public const string C_SEND_TO = "C_SEND_TO";
        /// <summary>
        /// Send To button TT
        /// </summary>
        public const string H_SEND_TO = "H_SEND_TO";
        /// <summary>
        /// Previous added
        /// </summary>
        public const string C_PREVIOUS_SEND_TO = "C_PREVIOUS_SEND_TO";
        /// <summary>
        /// Previous added TT
        /// </summary>
        public const string H_PREVIOUS_SEND_TO = "H_PREVIOUS_SEND_TO";
        /// <summary>
        /// Email subject
        /// </summary>
        public const string C_BLACK_BOX_EXPORT_SUBJECT = "C_BLACK_BOX_EXPORT_SUBJECT";
        /// <summary>
        /// Email Body
        /// </summary>
        public const string C_BLACK_BOX_EXPORT_BODY = "C_BLACK_BOX_EXPORT_BODY";

        /// <summary>
        /// Filter na zip soubory
        /// </summary>
        public const string C_ZIP_FILTER = "C_ZIP_FILTER";
        /// <summary>
        /// Black box radio button
        /// </summary>
        public const string C_BLACKBOX = "C_BLACKBOX";

        /// <summary>
        /// M_GPS_PLUGIN_NOT_FOUND
        /// </summary>
        public const string M_GPS_PLUGIN_NOT_FOUND= "M_GPS_PLUGIN_NOT_FOUND";

        /// <summary>
        /// Titulek okna s konfiguraci zdroju NMEA vet
        /// </summary>
        public const string NMEA_SOURCE_MANAGER_WIN_TITLE = "NMEA_SOURCE_MANAGER_WIN_TITLE";
        /// <summary>
        /// DVR przick
        /// </summary>
        public const string C_START = "C_START";
        /// <summary>
        /// DVR przick
        /// </summary>
        public const string C_STOP = "C_STOP";
        /// <summary>
        /// DVR przick
        /// </summary>
        public const string C_PAUSE = "C_PAUSE";
        /// <summary>
        /// DVR przick
        /// </summary>
        public const string C_REPLAY = "C_REPLAY";

        /// <summary>
        /// Column File
        /// </summary>
        public const string C_FILE = "C_FILE";
        /// <summary>
        /// File position
        /// </summary>
        public const string C_FILE_POSITION = "C_FILE_POSITION";
        /// <summary>
        /// Speed coeficient
        /// </summary>
        public const string C_SPEED_COEFICIENT = "C_SPEED_COEFICIENT";
        /// <summary>
        /// Column name
        /// </summary>
        public const string C_NAME2 = "C_NAME2";
        /// <summary>
        /// COlumn position
        /// </summary>
        public const string C_POSITION = "C_POSITION";

        /// <summary>
        /// Gps quality OK
        /// </summary>
        public const string QUALITY_DESCRIPTION_OK = "QUALITY_DESCRIPTION_OK";
        /// <summary>
        /// Gps quality WARNING
        /// </summary>
        public const string QUALITY_DESCRIPTION_WARNING = "QUALITY_DESCRIPTION_WARNING";
        /// <summary>
        /// Gps quality ERROR
        /// </summary>
        public const string QUALITY_DESCRIPTION_ERROR = "QUALITY_DESCRIPTION_ERROR";
        /// <summary>
        /// Gps quality FATAL
        /// </summary>
        public const string QUALITY_DESCRIPTION_FATAL = "QUALITY_DESCRIPTION_FATAL";

        /// <summary>
        /// Mode manual fix
        /// </summary>
        public const string MODE1_DESCRIPTION_MANUAL = "MODE1_DESCRIPTION_MANUAL";
        /// <summary>
        /// Mode automatic
        /// </summary>
        public const string MODE1_DESCRIPTION_AUTOMATIC = "MODE1_DESCRIPTION_AUTOMATIC";


        /// <summary>
        /// Gps data invalid
        /// </summary>
        public const string MODE2_DESCRIPTION_INVALID = "MODE2_DESCRIPTION_INVALID";
        /// <summary>
        /// Fix 2D
        /// </summary>
        public const string MODE2_DESCRIPTION_2D = "MODE2_DESCRIPTION_2D";
        /// <summary>
        /// Fix 3D
        /// </summary>
        public const string MODE2_DESCRIPTION_3D = "MODE2_DESCRIPTION_3D";
        public override ITranslationProvider Provider {
            get {
                return new ResxTranslationProvider(typeof(WELNEVEL.NAVIS.Plugins.GpsPlugin.Resources));
            }
        }
        
        public override string Resource {
            get {
                return this.GetType().Namespace;
            }
        }
        
        public enum ResourceKeys {
            START_GPS_SHORTCUT,
            STOP_GPS_SHORTCUT,
        }
    }
}
