/*
 * Builds a fixed, in-memory catalogue of licensable features. Each entry pairs a short public key
 * string with a private readable description, a flag, a quantity and the application type it
 * belongs to. The constructor fills one linked list in a set order, and every property reads from
 * that list. AvailableFeatures hands back the list itself, while the five per-application
 * properties each call AppAvailableFeatures, which scans the list and copies matching entries into
 * a fresh list. The catalogue is built only from the static strings and literal numbers declared
 * in the class, so two instances always start with identical contents.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Windows.Forms;
using System.Threading;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Net.Http;
using System.Data.SqlClient;
using NLog;
using MySql.Data.MySqlClient;
using System.Management;


namespace Sellano.Common
{
    /// <summary>
    /// Each instance owns a separate catalogue list created in its constructor, so changes made
    /// through one instance's AvailableFeatures are not seen by another instance. Callers that only
    /// need a key can read the static key fields without constructing a repository at all.
    /// </summary>
    public class SellanoFeatureRepository
    {
        // Feature Key Definitions - SEAT BASED AS FEATURES GO
        // ex: 5 Additional Sellano Call Center Seats
        public static readonly string KEY_VCC_10_DEFAULT_SEATS = "aaa";
        /// <summary>
        /// Key values are short, case-sensitive strings, and every value in this class is distinct;
        /// nothing enforces that, so a new key must be checked against all existing ones by hand.
        /// For example, vSa and vSA below differ only in letter case, so any code that compares
        /// keys must use case-sensitive, ordinal matching or an endpoint pack and a client pack
        /// would be mistaken for each other.
        /// </summary>
        public static readonly string KEY_VCC_5_ADDITIONAL_SEATS = "bbb";
        public static readonly string KEY_VCC_10_ADDITIONAL_SEATS = "ccc";
        public static readonly string KEY_VCC_25_ADDITIONAL_SEATS = "ddd";
        public static readonly string KEY_VCC_50_ADDITIONAL_SEATS = "eee";

        /// <summary>
        /// These keys are static readonly fields rather than const, so they cannot be used as
        /// switch case labels or attribute arguments; compare them with string equality instead.
        /// </summary>
        public static readonly string KEY_VOI_1_ADDITIONAL_MCU_MONITOR = "fff";
        public static readonly string KEY_VOI_3_ADDITIONAL_MCU_MONITORS = "ggg";

        public static readonly string KEY_VOI_1_ADDITIONAL_VCS_MONITOR = "hhh";
        public static readonly string KEY_VOI_3_ADDITIONAL_VCS_MONITORS = "iii";

        public static readonly string KEY_VOI_1_ADDITIONAL_TMS_MONITOR = "jjj";
        public static readonly string KEY_VOI_3_ADDITIONAL_TMS_MONITORS = "kkk";

        public static readonly string KEY_VOI_1_ADDITIONAL_OCS_MONITOR = "lll";
        public static readonly string KEY_VOI_3_ADDITIONAL_OCS_MONITORS = "mmm";

        public static readonly string KEY_VOI_1_ADDITIONAL_VCC_MONITOR = "nnn";
        public static readonly string KEY_VOI_3_ADDITIONAL_VCC_MONITORS = "ooo";

        public static readonly string KEY_VOI_1_ADDITIONAL_ISI_MONITOR = "ppp";
        public static readonly string KEY_VOI_3_ADDITIONAL_ISI_MONITORS = "qqq";

        /// <summary>
        /// The declaration order here (1, 5, 10, 50, 250, 25, 100, 500) does not decide anything at
        /// run time; the order callers see comes only from the AddLast sequence in the constructor,
        /// which adds these packs in ascending quantity.
        /// </summary>
        public static readonly string KEY_VCONTROLPRO_1_ADDITIONAL_ENDPOINT = "vCa";
        public static readonly string KEY_VCONTROLPRO_5_ADDITIONAL_ENDPOINTS = "vCb";
        public static readonly string KEY_VCONTROLPRO_10_ADDITIONAL_ENDPOINTS = "vCc";
        public static readonly string KEY_VCONTROLPRO_50_ADDITIONAL_ENDPOINTS = "vCd";
        public static readonly string KEY_VCONTROLPRO_250_ADDITIONAL_ENDPOINTS = "vCe";
        public static readonly string KEY_VCONTROLPRO_25_ADDITIONAL_ENDPOINTS = "vCf";
        public static readonly string KEY_VCONTROLPRO_100_ADDITIONAL_ENDPOINTS = "vCg";
        public static readonly string KEY_VCONTROLPRO_500_ADDITIONAL_ENDPOINTS = "vCh";
        /// <summary>
        /// This key ends in an uppercase X rather than a lowercase letter, which sets it apart from
        /// the endpoint keys above; the constructor registers it as a vControlPRO entry with
        /// quantity 1.
        /// </summary>
        public static readonly string KEY_VCONTROLPRO_ENABLE_COMPOSITING = "vCX";

        public static readonly string KEY_VCONTROLAGENT_1_ADDITIONAL_ENDPOINT = "vAa";
        public static readonly string KEY_VCONTROLAGENT_5_ADDITIONAL_ENDPOINTS = "vAb";
        public static readonly string KEY_VCONTROLAGENT_10_ADDITIONAL_ENDPOINTS = "vAc";
        public static readonly string KEY_VCONTROLAGENT_50_ADDITIONAL_ENDPOINTS = "vAd";
        public static readonly string KEY_VCONTROLAGENT_250_ADDITIONAL_ENDPOINTS = "vAe";
        public static readonly string KEY_VCONTROLAGENT_25_ADDITIONAL_ENDPOINTS = "vAf";
        public static readonly string KEY_VCONTROLAGENT_100_ADDITIONAL_ENDPOINTS = "vAg";
        public static readonly string KEY_VCONTROLAGENT_500_ADDITIONAL_ENDPOINTS = "vAh";

        /// <summary>
        /// The vControlServer endpoint keys use lowercase suffixes a to h, while the client keys
        /// below use the same letters in uppercase, so only letter case separates each endpoint
        /// pack from the client pack with the same suffix.
        /// </summary>
        public static readonly string KEY_VCONTROLSERVER_1_ADDITIONAL_ENDPOINT = "vSa";
        public static readonly string KEY_VCONTROLSERVER_5_ADDITIONAL_ENDPOINTS = "vSb";
        public static readonly string KEY_VCONTROLSERVER_10_ADDITIONAL_ENDPOINTS = "vSc";
        public static readonly string KEY_VCONTROLSERVER_25_ADDITIONAL_ENDPOINTS = "vSd";
        public static readonly string KEY_VCONTROLSERVER_50_ADDITIONAL_ENDPOINTS = "vSe";
        public static readonly string KEY_VCONTROLSERVER_100_ADDITIONAL_ENDPOINTS = "vSf";
        public static readonly string KEY_VCONTROLSERVER_250_ADDITIONAL_ENDPOINTS = "vSg";
        public static readonly string KEY_VCONTROLSERVER_500_ADDITIONAL_ENDPOINTS = "vSh";

        /// <summary>
        /// The client packs carry the same application type as the endpoint packs when registered,
        /// so they appear together in the same per-application list, and only the key tells them
        /// apart.
        /// </summary>
        public static readonly string KEY_VCONTROLSERVER_1_ADDITIONAL_CLIENT = "vSA";
        public static readonly string KEY_VCONTROLSERVER_5_ADDITIONAL_CLIENTS = "vSB";
        public static readonly string KEY_VCONTROLSERVER_10_ADDITIONAL_CLIENTS = "vSC";
        public static readonly string KEY_VCONTROLSERVER_25_ADDITIONAL_CLIENTS = "vSD";
        public static readonly string KEY_VCONTROLSERVER_50_ADDITIONAL_CLIENTS = "vSE";
        public static readonly string KEY_VCONTROLSERVER_100_ADDITIONAL_CLIENTS = "vSF";
        public static readonly string KEY_VCONTROLSERVER_250_ADDITIONAL_CLIENTS = "vSG";
        public static readonly string KEY_VCONTROLSERVER_500_ADDITIONAL_CLIENTS = "vSH";

        /// <summary>
        /// The compositing-license keys end in digits 0 to 7, keeping them distinct from both the
        /// lowercase endpoint keys and the uppercase client keys that share the same prefix.
        /// </summary>
        public static readonly string KEY_VCONTROLSERVER_1_ADDITIONAL_COMPOSITING_LICENSE = "vS0";
        public static readonly string KEY_VCONTROLSERVER_5_ADDITIONAL_COMPOSITING_LICENSES = "vS1";
        public static readonly string KEY_VCONTROLSERVER_10_ADDITIONAL_COMPOSITING_LICENSES = "vS2";
        public static readonly string KEY_VCONTROLSERVER_25_ADDITIONAL_COMPOSITING_LICENSES = "vS3";
        public static readonly string KEY_VCONTROLSERVER_50_ADDITIONAL_COMPOSITING_LICENSES = "vS4";
        public static readonly string KEY_VCONTROLSERVER_100_ADDITIONAL_COMPOSITING_LICENSES = "vS5";
        public static readonly string KEY_VCONTROLSERVER_250_ADDITIONAL_COMPOSITING_LICENSES = "vS6";
        public static readonly string KEY_VCONTROLSERVER_500_ADDITIONAL_COMPOSITING_LICENSES = "vS7";


        // Feature Descriptions - THESE ARE WORDY
        // ex: Sellano Call Center: 5 Additional Queue Member Seats
        private static readonly string DESC_VCC_10_DEFAULT_SEATS = "Sellano Call Center: 10 Default Queue Member Seats";
        /// <summary>
        /// Descriptions are private, so they reach callers only inside the feature objects the
        /// constructor creates. Each one is paired in the constructor with the key of the same
        /// suffix, so adding a feature needs three matching edits: a KEY field, a DESC field and an
        /// AddLast line that uses both.
        /// </summary>
        private static readonly string DESC_VCC_5_ADDITIONAL_SEATS = "Sellano Call Center: 5 Additional Queue Member Seats";
        private static readonly string DESC_VCC_10_ADDITIONAL_SEATS = "Sellano Call Center: 10 Additional Queue Member Seats";
        private static readonly string DESC_VCC_25_ADDITIONAL_SEATS = "Sellano Call Center: 25 Additional Queue Member Seats";
        private static readonly string DESC_VCC_50_ADDITIONAL_SEATS = "Sellano Call Center: 50 Additional Queue Member Seats";

        private static readonly string DESC_VOI_1_ADDITIONAL_MCU_MONITOR = "VOI: 1 Additional Codian MCU Monitor";
        private static readonly string DESC_VOI_3_ADDITIONAL_MCU_MONITORS = "VOI: 3 Additional Codian MCU Monitors";

        private static readonly string DESC_VOI_1_ADDITIONAL_VCS_MONITOR = "VOI: 1 Additional Tandberg VCS Monitor";
        private static readonly string DESC_VOI_3_ADDITIONAL_VCS_MONITORS = "VOI: 3 Additional Tandberg VCS Monitors";

        private static readonly string DESC_VOI_1_ADDITIONAL_TMS_MONITOR = "VOI: 1 Additional Tandberg TMS Monitor";
        private static readonly string DESC_VOI_3_ADDITIONAL_TMS_MONITORS = "VOI: 3 Additional Tandberg TMS Monitors";

        private static readonly string DESC_VOI_1_ADDITIONAL_OCS_MONITOR = "VOI: 1 Additional Microsoft OCS Monitor";
        private static readonly string DESC_VOI_3_ADDITIONAL_OCS_MONITORS = "VOI: 3 Additional Microsoft OCS Monitors";

        private static readonly string DESC_VOI_1_ADDITIONAL_VCC_MONITOR = "VOI: 1 Additional Sellano VCC Monitor";
        private static readonly string DESC_VOI_3_ADDITIONAL_VCC_MONITORS = "VOI: 3 Additional Sellano VCC Monitors";

        private static readonly string DESC_VOI_1_ADDITIONAL_ISI_MONITOR = "VOI: 1 Additional Cisco ISI Monitor";
        private static readonly string DESC_VOI_3_ADDITIONAL_ISI_MONITORS = "VOI: 3 Additional Cisco ISI Monitors";

        private static readonly string DESC_VCONTROLPRO_1_ADDITIONAL_ENDPOINT = "Sellano vControlPRO: 1 Additional Endpoint";
        private static readonly string DESC_VCONTROLPRO_5_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 5 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_10_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 10 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_50_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 50 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_250_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 250 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_25_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 25 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_100_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 100 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_500_ADDITIONAL_ENDPOINTS = "Sellano vControlPRO: 500 Additional Endpoints";
        private static readonly string DESC_VCONTROLPRO_ENABLE_COMPOSITING = "Sellano vControlPRO: Enable Compositing";

        private static readonly string DESC_VCONTROLAGENT_1_ADDITIONAL_ENDPOINT = "Sellano vControlAgent: 1 Additional Endpoint";
        private static readonly string DESC_VCONTROLAGENT_5_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 5 Additional Endpoints";
        private static readonly string DESC_VCONTROLAGENT_10_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 10 Additional Endpoints";
        private static readonly string DESC_VCONTROLAGENT_50_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 50 Additional Endpoints";
        private static readonly string DESC_VCONTROLAGENT_250_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 250 Additional Endpoints";
        private static readonly string DESC_VCONTROLAGENT_25_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 25 Additional Endpoints";
        private static readonly string DESC_VCONTROLAGENT_100_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 100 Additional Endpoints";
        private static readonly string DESC_VCONTROLAGENT_500_ADDITIONAL_ENDPOINTS = "Sellano vControlAgent: 500 Additional Endpoints";

        private static readonly string DESC_VCONTROLSERVER_1_ADDITIONAL_ENDPOINT = "Sellano vControl Server: 1 Additional Endpoint";
        private static readonly string DESC_VCONTROLSERVER_5_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 5 Additional Endpoints";
        private static readonly string DESC_VCONTROLSERVER_10_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 10 Additional Endpoints";
        private static readonly string DESC_VCONTROLSERVER_25_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 25 Additional Endpoints";
        private static readonly string DESC_VCONTROLSERVER_50_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 50 Additional Endpoints";
        private static readonly string DESC_VCONTROLSERVER_100_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 100 Additional Endpoints";
        private static readonly string DESC_VCONTROLSERVER_250_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 250 Additional Endpoints";
        private static readonly string DESC_VCONTROLSERVER_500_ADDITIONAL_ENDPOINTS = "Sellano vControl Server: 500 Additional Endpoints";

        private static readonly string DESC_VCONTROLSERVER_1_ADDITIONAL_CLIENT = "Sellano vControl Server: 1 Additional Client";
        private static readonly string DESC_VCONTROLSERVER_5_ADDITIONAL_CLIENTS = "Sellano vControl Server: 5 Additional Clients";
        private static readonly string DESC_VCONTROLSERVER_10_ADDITIONAL_CLIENTS = "Sellano vControl Server: 10 Additional Clients";
        private static readonly string DESC_VCONTROLSERVER_25_ADDITIONAL_CLIENTS = "Sellano vControl Server: 25 Additional Clients";
        private static readonly string DESC_VCONTROLSERVER_50_ADDITIONAL_CLIENTS = "Sellano vControl Server: 50 Additional Clients";
        private static readonly string DESC_VCONTROLSERVER_100_ADDITIONAL_CLIENTS = "Sellano vControl Server: 100 Additional Clients";
        private static readonly string DESC_VCONTROLSERVER_250_ADDITIONAL_CLIENTS = "Sellano vControl Server: 250 Additional Clients";
        private static readonly string DESC_VCONTROLSERVER_500_ADDITIONAL_CLIENTS = "Sellano vControl Server: 500 Additional Clients";

        private static readonly string DESC_VCONTROLSERVER_1_ADDITIONAL_COMPOSITING_LICENSE = "Sellano vControl Server: 1 Additional Compositing License";
        private static readonly string DESC_VCONTROLSERVER_5_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 5 Additional Compositing Licenses";
        private static readonly string DESC_VCONTROLSERVER_10_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 10 Additional Compositing Licenses";
        private static readonly string DESC_VCONTROLSERVER_25_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 25 Additional Compositing Licenses";
        private static readonly string DESC_VCONTROLSERVER_50_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 50 Additional Compositing Licenses";
        private static readonly string DESC_VCONTROLSERVER_100_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 100 Additional Compositing Licenses";
        private static readonly string DESC_VCONTROLSERVER_250_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 250 Additional Compositing Licenses";
        private static readonly string DESC_VCONTROLSERVER_500_ADDITIONAL_COMPOSITING_LICENSES = "Sellano vControl Server: 500 Additional Compositing Licenses";


        // List of Available Features in the program, generated in constructor
        private LinkedList<SellanoAvailableFeature> __availableFeatures = null;


        /// <summary>
        /// Constructor creates list of available features
        /// </summary>
        public SellanoFeatureRepository()
        {
            // Replaces the null initial value. The class assigns this field nowhere else and the
            // property exposes no setter, so after construction it is never null. Entries are
            // appended in the order below, and that order is what every property returns.
            __availableFeatures = new LinkedList<SellanoAvailableFeature>();

            // Sellano Call Center: seats
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCC_10_DEFAULT_SEATS, DESC_VCC_10_DEFAULT_SEATS, false, 10, SellanoApplicationType.VideoCallCenter));
            // Only the default-seat entry above passes false as the third argument; every other
            // entry in this constructor passes true. The fourth argument repeats the count in the
            // key's name: 10 for the default seats, 5 here, then 10, 25 and 50.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCC_5_ADDITIONAL_SEATS, DESC_VCC_5_ADDITIONAL_SEATS, true, 5, SellanoApplicationType.VideoCallCenter));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCC_10_ADDITIONAL_SEATS, DESC_VCC_10_ADDITIONAL_SEATS, true, 10, SellanoApplicationType.VideoCallCenter));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCC_25_ADDITIONAL_SEATS, DESC_VCC_25_ADDITIONAL_SEATS, true, 25, SellanoApplicationType.VideoCallCenter));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCC_50_ADDITIONAL_SEATS, DESC_VCC_50_ADDITIONAL_SEATS, true, 50, SellanoApplicationType.VideoCallCenter));

            // VOI - Monitors
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_1_ADDITIONAL_MCU_MONITOR, DESC_VOI_1_ADDITIONAL_MCU_MONITOR, true, 1, SellanoApplicationType.VOI));
            // The VOI entries come in pairs per monitor kind, with quantity 1 then 3, in the order
            // MCU, VCS, TMS, OCS, VCC, ISI. The VCC monitor pair is tagged VOI, not
            // VideoCallCenter, so it appears in the VOI list and not in the call center list.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_3_ADDITIONAL_MCU_MONITORS, DESC_VOI_3_ADDITIONAL_MCU_MONITORS, true, 3, SellanoApplicationType.VOI));

            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_1_ADDITIONAL_VCS_MONITOR, DESC_VOI_1_ADDITIONAL_VCS_MONITOR, true, 1, SellanoApplicationType.VOI));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_3_ADDITIONAL_VCS_MONITORS, DESC_VOI_3_ADDITIONAL_VCS_MONITORS, true, 3, SellanoApplicationType.VOI));

            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_1_ADDITIONAL_TMS_MONITOR, DESC_VOI_1_ADDITIONAL_TMS_MONITOR, true, 1, SellanoApplicationType.VOI));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_3_ADDITIONAL_TMS_MONITORS, DESC_VOI_3_ADDITIONAL_TMS_MONITORS, true, 3, SellanoApplicationType.VOI));

            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_1_ADDITIONAL_OCS_MONITOR, DESC_VOI_1_ADDITIONAL_OCS_MONITOR, true, 1, SellanoApplicationType.VOI));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_3_ADDITIONAL_OCS_MONITORS, DESC_VOI_3_ADDITIONAL_OCS_MONITORS, true, 3, SellanoApplicationType.VOI));

            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_1_ADDITIONAL_VCC_MONITOR, DESC_VOI_1_ADDITIONAL_VCC_MONITOR, true, 1, SellanoApplicationType.VOI));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_3_ADDITIONAL_VCC_MONITORS, DESC_VOI_3_ADDITIONAL_VCC_MONITORS, true, 3, SellanoApplicationType.VOI));

            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_1_ADDITIONAL_ISI_MONITOR, DESC_VOI_1_ADDITIONAL_ISI_MONITOR, true, 1, SellanoApplicationType.VOI));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VOI_3_ADDITIONAL_ISI_MONITORS, DESC_VOI_3_ADDITIONAL_ISI_MONITORS, true, 3, SellanoApplicationType.VOI));

            // vControl PRO - Endpoints
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_1_ADDITIONAL_ENDPOINT, DESC_VCONTROLPRO_1_ADDITIONAL_ENDPOINT, true, 1, SellanoApplicationType.vControlPRO));
            // Unlike the field declarations, these are added in ascending quantity (1, 5, 10, 25,
            // 50, 100, 250, 500), so the filtered vControlPRO list comes out sorted by pack size,
            // with the compositing entry last.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_5_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_5_ADDITIONAL_ENDPOINTS, true, 5, SellanoApplicationType.vControlPRO));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_10_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_10_ADDITIONAL_ENDPOINTS, true, 10, SellanoApplicationType.vControlPRO));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_25_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_25_ADDITIONAL_ENDPOINTS, true, 25, SellanoApplicationType.vControlPRO));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_50_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_50_ADDITIONAL_ENDPOINTS, true, 50, SellanoApplicationType.vControlPRO));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_100_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_100_ADDITIONAL_ENDPOINTS, true, 100, SellanoApplicationType.vControlPRO));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_250_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_250_ADDITIONAL_ENDPOINTS, true, 250, SellanoApplicationType.vControlPRO));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_500_ADDITIONAL_ENDPOINTS, DESC_VCONTROLPRO_500_ADDITIONAL_ENDPOINTS, true, 500, SellanoApplicationType.vControlPRO));
            // The compositing entry has quantity 1, the same as the one-endpoint pack, so the
            // number alone cannot distinguish them; code that totals or classifies vControlPRO
            // entries has to look at the key.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLPRO_ENABLE_COMPOSITING, DESC_VCONTROLPRO_ENABLE_COMPOSITING, true, 1, SellanoApplicationType.vControlPRO));

            // vControl Agent - Endpoints
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_1_ADDITIONAL_ENDPOINT, DESC_VCONTROLAGENT_1_ADDITIONAL_ENDPOINT, true, 1, SellanoApplicationType.vControlAgent));
            // The vControlAgent packs follow the same ascending 1 to 500 pattern as vControlPRO
            // but carry their own application type, so the two groups never mix in the filtered
            // lists.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_5_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_5_ADDITIONAL_ENDPOINTS, true, 5, SellanoApplicationType.vControlAgent));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_10_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_10_ADDITIONAL_ENDPOINTS, true, 10, SellanoApplicationType.vControlAgent));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_25_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_25_ADDITIONAL_ENDPOINTS, true, 25, SellanoApplicationType.vControlAgent));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_50_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_50_ADDITIONAL_ENDPOINTS, true, 50, SellanoApplicationType.vControlAgent));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_100_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_100_ADDITIONAL_ENDPOINTS, true, 100, SellanoApplicationType.vControlAgent));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_250_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_250_ADDITIONAL_ENDPOINTS, true, 250, SellanoApplicationType.vControlAgent));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLAGENT_500_ADDITIONAL_ENDPOINTS, DESC_VCONTROLAGENT_500_ADDITIONAL_ENDPOINTS, true, 500, SellanoApplicationType.vControlAgent));

            // VCS - Endpoints
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_1_ADDITIONAL_ENDPOINT, DESC_VCONTROLSERVER_1_ADDITIONAL_ENDPOINT, true, 1, SellanoApplicationType.vControlServer));
            // These endpoint packs are tagged vControlServer, the same type used by the client and
            // compositing-license groups that follow.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_5_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_5_ADDITIONAL_ENDPOINTS, true, 5, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_10_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_10_ADDITIONAL_ENDPOINTS, true, 10, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_25_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_25_ADDITIONAL_ENDPOINTS, true, 25, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_50_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_50_ADDITIONAL_ENDPOINTS, true, 50, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_100_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_100_ADDITIONAL_ENDPOINTS, true, 100, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_250_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_250_ADDITIONAL_ENDPOINTS, true, 250, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_500_ADDITIONAL_ENDPOINTS, DESC_VCONTROLSERVER_500_ADDITIONAL_ENDPOINTS, true, 500, SellanoApplicationType.vControlServer));

            // VCS - Clients
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_1_ADDITIONAL_CLIENT, DESC_VCONTROLSERVER_1_ADDITIONAL_CLIENT, true, 1, SellanoApplicationType.vControlServer));
            // Because these client packs share the vControlServer type with the endpoint packs, a
            // quantity of 5 could mean five endpoints or five clients; the key is the only field
            // that tells them apart.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_5_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_5_ADDITIONAL_CLIENTS, true, 5, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_10_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_10_ADDITIONAL_CLIENTS, true, 10, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_25_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_25_ADDITIONAL_CLIENTS, true, 25, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_50_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_50_ADDITIONAL_CLIENTS, true, 50, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_100_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_100_ADDITIONAL_CLIENTS, true, 100, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_250_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_250_ADDITIONAL_CLIENTS, true, 250, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_500_ADDITIONAL_CLIENTS, DESC_VCONTROLSERVER_500_ADDITIONAL_CLIENTS, true, 500, SellanoApplicationType.vControlServer));

            // VCS - Compositing License Count
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_1_ADDITIONAL_COMPOSITING_LICENSE, DESC_VCONTROLSERVER_1_ADDITIONAL_COMPOSITING_LICENSE, true, 1, SellanoApplicationType.vControlServer));
            // Compositing licenses are the last group added; once this block finishes, the
            // catalogue holds 58 entries: 5 call center, 12 VOI, 9 vControlPRO, 8 vControlAgent
            // and 24 vControlServer.
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_5_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_5_ADDITIONAL_COMPOSITING_LICENSES, true, 5, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_10_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_10_ADDITIONAL_COMPOSITING_LICENSES, true, 10, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_25_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_25_ADDITIONAL_COMPOSITING_LICENSES, true, 25, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_50_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_50_ADDITIONAL_COMPOSITING_LICENSES, true, 50, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_100_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_100_ADDITIONAL_COMPOSITING_LICENSES, true, 100, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_250_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_250_ADDITIONAL_COMPOSITING_LICENSES, true, 250, SellanoApplicationType.vControlServer));
            __availableFeatures.AddLast(new SellanoAvailableFeature(KEY_VCONTROLSERVER_500_ADDITIONAL_COMPOSITING_LICENSES, DESC_VCONTROLSERVER_500_ADDITIONAL_COMPOSITING_LICENSES, true, 500, SellanoApplicationType.vControlServer));
        }

        /// <summary>
        /// A list of all Available Features
        /// Can be used for enumeration; per-application lists are available through the properties below
        /// </summary>
        public LinkedList<SellanoAvailableFeature> AvailableFeatures
        {
            // Returns the field itself, not a copy. AddLast or Remove called on the returned list
            // changes this repository's catalogue and therefore changes what every per-application
            // property returns afterwards. The per-application properties, by contrast, return new
            // lists that callers may change freely.
            get { return __availableFeatures; }
        }

        /// <summary>
        /// A list of all VCC Available Features
        /// </summary>
        public LinkedList<SellanoAvailableFeature> VideoCallCenterAvailableFeatures
        {
            // Each read scans the whole catalogue and allocates a new list, so two reads return
            // different list objects with equal contents; store the result in a local when it is
            // needed more than once. With the constructor's data this holds 5 entries, starting
            // with the default-seat entry.
            get { return AppAvailableFeatures(SellanoApplicationType.VideoCallCenter); }
        }

        /// <summary>
        /// A list of all VOI Available Features
        /// </summary>
        public LinkedList<SellanoAvailableFeature> VOIAvailableFeatures
        {
            // Returns the 12 VOI monitor entries, in the same pairwise order the constructor used.
            get { return AppAvailableFeatures(SellanoApplicationType.VOI); }
        }

        /// <summary>
        /// A list of all vControl PRO Available Features
        /// </summary>
        public LinkedList<SellanoAvailableFeature> vControlPROAvailableFeatures
        {
            // Returns 9 entries: the eight endpoint packs in ascending size, then the compositing
            // entry.
            get { return AppAvailableFeatures(SellanoApplicationType.vControlPRO); }
        }

        /// <summary>
        /// A list of all vControl Agent Available Features
        /// </summary>
        public LinkedList<SellanoAvailableFeature> vControlAgentAvailableFeatures
        {
            // Returns the 8 vControlAgent endpoint packs, ascending from 1 to 500.
            get { return AppAvailableFeatures(SellanoApplicationType.vControlAgent); }
        }

        /// <summary>
        /// A list of all Sellano vControl VCS Available Features
        /// </summary>
        public LinkedList<SellanoAvailableFeature> vControlServerAvailableFeatures
        {
            // Returns 24 entries in three consecutive runs of eight: endpoints, then clients, then
            // compositing licenses. Callers that need only one kind must filter further by key.
            get { return AppAvailableFeatures(SellanoApplicationType.vControlServer); }
        }

        /// <summary>
        /// Generates and returns a list of features for an application
        /// </summary>
        /// <param name="appType">Application type to generate filtered list for</param>
        /// <returns>List of Available Features filtered by application</returns>
        private LinkedList<SellanoAvailableFeature> AppAvailableFeatures(SellanoApplicationType appType)
        {
            // A new list is built on every call, so an application type with no matching entries
            // yields an empty list rather than null, and the caller owns the result.
            LinkedList<SellanoAvailableFeature> filteredFeatures = new LinkedList<SellanoAvailableFeature>();

            // Walks the catalogue front to back, so the output keeps the constructor's insertion
            // order. The cost is one pass over all entries per call, currently 58 comparisons.
            foreach (SellanoAvailableFeature feature in __availableFeatures)
            {
                // Each entry carries exactly one application type, so it lands in at most one
                // per-application list. As a check, the five lists add up to 5 + 12 + 9 + 8 + 24 =
                // 58, which is the whole catalogue.
                if (feature.SellanoApplicationType == appType)
                {
                    // AddLast appends at the tail, so matching entries stay in the same relative
                    // order they had in the catalogue.
                    filteredFeatures.AddLast(feature);
                }
            }

            // The returned list is detached from the catalogue: adding to or removing from it
            // leaves __availableFeatures and later calls unaffected.
            return filteredFeatures;
        }
    }
}
