/*
 * Wraps the native felica.dll reader/writer library for the test program and turns its failures
 * into printed Japanese messages. Each public method of Felica forwards to one P/Invoke entry
 * point; when that returns false, LastError asks the library for its last reader/writer error
 * code, and PrintError looks the code up in FelicaRWErrors.GetFelicaRwErrorMessage and hands the
 * text to Util.PrintMessage. Polling fills unmanaged buffers for a polling request, reads the
 * card's 8-byte IDm back and packs it into a long, using -1 when no IDm is obtained. No call order
 * is enforced here; each wrapper relies on the native side's own state and its last-error report.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FelicaTest
{
    /// <summary>
    /// Holds the reader/writer error codes that the native library reports through
    /// get_last_error_types, with a lookup from code to message; the codes run consecutively from
    /// 100 to 175, and each constant's summary repeats its message text.
    /// </summary>
    internal class FelicaRWErrors
    {
        /// <summary>
        /// @brief エラーは発生していません
        /// </summary>
        internal const int RW_ERROR_NOT_OCCURRED = 100;

        /// <summary>
        /// @brief 未定義のエラーです
        /// </summary>
        internal const int RW_UNKNOWN_ERROR = 101;

        /// <summary>
        /// @brief 関数の引数が不正です
        /// </summary>
        internal const int RW_ILLEGAL_ARGUMENT = 102;

        /// <summary>
        /// @brief メモリの確保が出来ません
        /// </summary>
        internal const int RW_MEMORY_ALLOCATION_ERROR = 103;

        /// <summary>
        /// @brief スレッドの生成に失敗しました
        /// </summary>
        internal const int RW_THREAD_CREATION_ERROR = 104;

        /// <summary>
        /// @brief ライブラリが初期化されていません
        /// </summary>
        internal const int RW_LIBRARY_NOT_INITIALIZED = 105;

        /// <summary>
        /// @brief ライブラリは既に初期化されています
        /// </summary>
        internal const int RW_LIBRARY_ALREADY_INITIALIZED = 106;

        /// <summary>
        /// @brief 不正なファイル名が指定されました
        /// </summary>
        internal const int RW_INVALID_FILE_NAME = 107;

        /// <summary>
        /// @brief ファイルを見つけることが出来ません
        /// </summary>
        internal const int RW_FILE_NOT_FOUND = 108;

        /// <summary>
        /// @brief ファイルをオープンすることが出来ません
        /// </summary>
        internal const int RW_FILE_OPEN_ERROR = 109;

        /// <summary>
        /// @brief ファイルがオープンされていません
        /// </summary>
        internal const int RW_FILE_NOT_OPENED = 110;

        /// <summary>
        /// @brief ファイルは既にオープンされています
        /// </summary>
        internal const int RW_FILE_ALREADY_OPENED = 111;

        /// <summary>
        /// @brief 不正なディレクトリ名が指定されました
        /// </summary>
        internal const int RW_INVALID_DIRECTORY_NAME = 112;

        /// <summary>
        /// @brief ディレクトリを見つけることが出来ません
        /// </summary>
        internal const int RW_DIRECTORY_NOT_FOUND = 113;

        /// <summary>
        /// @brief ディレクトリをオープンすることが出来ません
        /// </summary>
        internal const int RW_DIRECTORY_OPEN_ERROR = 114;

        /// <summary>
        /// @brief ディレクトリがオープンされていません
        /// </summary>
        internal const int RW_DIRECTORY_NOT_OPENED = 115;

        /// <summary>
        /// @brief ディレクトリは既にオープンされています
        /// </summary>
        internal const int RW_DIRECTORY_ALREADY_OPENED = 116;

        /// <summary>
        /// @brief 不正なポート名が指定されました
        /// </summary>
        internal const int RW_INVALID_COMMUNICATIONS_PORT_NAME = 117;

        /// <summary>
        /// @brief ポートを見つけることが出来ません
        /// </summary>
        internal const int RW_COMMUNICATIONS_PORT_NOT_FOUND = 118;

        /// <summary>
        /// @brief ポートをオープンすることが出来ません
        /// </summary>
        internal const int RW_COMMUNICATIONS_PORT_OPEN_ERORR = 119;

        /// <summary>
        /// @brief ポートがオープンされていません
        /// </summary>
        internal const int RW_COMMUNICATIONS_PORT_NOT_OPENED = 120;

        /// <summary>
        /// @brief ポートは既にオープンされています
        /// </summary>
        internal const int RW_COMMUNICATIONS_PORT_ALREADY_OPENED = 121;

        /// <summary>
        /// @brief タイムアウトの値が不正です
        /// </summary>
        internal const int RW_INVALID_TIME_OUT = 122;

        /// <summary>
        /// @brief ボーレートの値が不正です
        /// </summary>
        internal const int RW_INVALID_BAUD_RATE = 123;

        /// <summary>
        /// @brief プラグインのホームディレクトリが設定されていません
        /// </summary>
        internal const int RW_PLUGINS_HOME_DIRECTORY_NOT_SETTED = 124;

        /// <summary>
        /// @brief プラグインのホームディレクトリを見つけることが出来ません
        /// </summary>
        internal const int RW_PLUGINS_HOME_DIRECTORY_NOT_FOUND = 125;

        /// <summary>
        /// @brief プラグインの初期化に失敗しました
        /// </summary>
        internal const int RW_PLUGINS_INITIALIZE_ERROR = 126;

        /// <summary>
        /// @brief プラグインを見つけることが出来ません
        /// </summary>
        internal const int RW_PLUGIN_NOT_FOUND = 127;

        /// <summary>
        /// @brief コマンド・プラグインを見つけることが出来ません
        /// </summary>
        internal const int RW_COMMAND_PLUGIN_NOT_FOUND = 128;

        /// <summary>
        /// @brief デバイス・プラグインを見つけることが出来ません
        /// </summary>
        internal const int RW_DEVICE_PLUGIN_NOT_FOUND = 129;

        /// <summary>
        /// @brief セキュリティ・プラグインを見つけることが出来ません
        /// </summary>
        internal const int RW_SECURITY_PLUGIN_NOT_FOUND = 130;

        /// <summary>
        /// @brief テーブルへのアクセスに失敗しました
        /// </summary>
        internal const int RW_TABLE_ACCESS_ERROR = 131;

        /// <summary>
        /// @brief コマンドが見つかりません
        /// </summary>
        internal const int RW_COMMAND_NOT_FOUND = 132;

        /// <summary>
        /// @brief スクリプトの実行に失敗しました
        /// </summary>
        internal const int RW_SCRIPT_EXECUTION_ERROR = 133;

        /// <summary>
        /// @brief ポートの初期化に失敗しました
        /// </summary>
        internal const int RW_COMMUNICATIONS_PORT_INITIALIZE_ERROR = 134;

        /// <summary>
        /// @brief ポートのタイムアウトの設定に失敗しました
        /// </summary>
        internal const int RW_COMMUNICATIONAS_PORT_SET_TIME_OUT_ERROR = 135;

        /// <summary>
        /// @brief ポートのデバイスコントロールの設定が不正です
        /// </summary>
        internal const int RW_ILLEGAL_COMMUNICATIONS_PORT_STATUS = 136;

        /// <summary>
        /// @brief ポートのマスキングに失敗しました
        /// </summary>
        internal const int RW_COMMUNICATIONS_PORT_MASKING_ERROR = 137;

        /// <summary>
        /// @brief ポートのパージングに失敗しました
        /// </summary>
        internal const int RW_COMMUNICATIONAS_PORT_PURGING_ERROR = 138;

        /// <summary>
        /// @brief 平文データの取得に失敗しました
        /// </summary>
        internal const int RW_PLAIN_DATA_LOAD_ERROR = 139;

        /// <summary>
        /// @brief 平文データの保存に失敗しました
        /// </summary>
        internal const int RW_PLAIN_DATA_SAVE_ERROR = 140;

        /// <summary>
        /// @brief 暗号文データの取得に失敗しました
        /// </summary>
        internal const int RW_CIPHER_DATA_LOAD_ERROR = 141;

        /// <summary>
        /// @brief 暗号文データの保存に失敗しました
        /// </summary>
        internal const int RW_CIPHER_DATA_SAVE_ERROR = 142;

        /// <summary>
        /// @brief 認証に必要な乱数列がセットされていません
        /// </summary>
        internal const int RW_RANDOM_NUMBER_NOT_SETTED = 143;

        /// <summary>
        /// @brief トランザクション ID がセットされていません
        /// </summary>
        internal const int RW_TRANSACTION_ID_NOT_SETTED = 144;

        /// <summary>
        /// @brief データを暗号化するために必要なトランザクションキーの取得に失敗しました
        /// </summary>
        internal const int RW_TRANSACTION_KEY_ACCESS_ERROR = 145;

        /// <summary>
        /// @brief データを暗号化するために必要なトランザクションキーが不正です
        /// </summary>
        internal const int RW_ILLEGAL_TRANSACTION_KEY = 146;

        /// <summary>
        /// @brief コミュニケーション・パリティーのチェックで不整合が生じました．
        /// </summary>
        internal const int RW_COMMUNICATIONS_PARITY_ERROR = 147;

        /// <summary>
        /// @brief リーダ・ライタから NACK を受信しました．
        /// </summary>
        internal const int RW_NAK_RECEIVED = 148;

        /// <summary>
        /// @brief リーダ・ライタからシンタックスエラーと通知されました
        /// </summary>
        internal const int RW_SYNTAX_ERROR = 149;

        /// <summary>
        /// @brief リーダ・ライタから不正なパケットを受信しました
        /// </summary>
        internal const int RW_ILLEGAL_PACKET_RECEIVED = 150;

        /// <summary>
        /// @brief 一回のセッションで通信出来るシーケンスの回数を越えました
        /// </summary>
        internal const int RW_SESSION_COUNT_OVER = 151;

        /// <summary>
        /// @brief リーダ・ライタからの応答がありません
        /// </summary>
        internal const int RW_RESPONSE_PACKET_NOT_RECEIVED = 152;

        /// <summary>
        /// @brief リーダ・ライタへのデータの送信に失敗しました．
        /// </summary>
        internal const int RW_DATA_SENDING_ERROR = 153;

        /// <summary>
        /// @brief リーダ・ライタへのデータの送信でタイムアウトしました．
        /// </summary>
        internal const int RW_DATA_SENDING_TIME_OUT = 154;

        /// <summary>
        /// @brief リーダ・ライタからのデータの受信に失敗しました．
        /// </summary>
        internal const int RW_DATA_RECEIVING_ERROR = 155;

        /// <summary>
        /// @brief リーダ・ライタからのデータの受信でタイムアウトしました．
        /// </summary>
        internal const int RW_DATA_RECEIVING_TIME_OUT = 156;

        /// <summary>
        /// @brief カードを補足することが出来ませんでした．
        /// </summary>
        internal const int RW_CARD_NOT_FOUND = 157;

        /// <summary>
        /// @brief カードのインデックスが不正なためカードの情報を取得できませんでした．
        /// </summary>
        internal const int RW_INVALID_CARD_INDEX = 158;

        /// <summary>
        /// @brief カードからエラーのステータスフラグを受信しました．
        /// </summary>
        internal const int RW_CARD_STATUS_FLAG_ERROR = 159;

        /// <summary>
        /// @brief コミュニケートスルーコマンドに対しての応答がありません
        /// </summary>
        internal const int RW_DUMB_RESPONSE_PACKET_NOT_RECEIVED = 160;

        /// <summary>
        /// @brief ユーザーキーの指定方法が正しくありません
        /// </summary>
        internal const int RW_USER_KEY_ERROR = 161;

        /// <summary>
        /// @brief 使用期限が切れています．
        /// </summary>
        internal const int RW_USER_KEY_EXPIRATION = 162;

        /// <summary>
        /// @brief コールバックパラメータが設定されていません
        /// </summary>
        internal const int RW_CALL_BACK_PARAMETERS_NOT_SETTED = 163;

        /// <summary>
        /// @brief リーダライタが接続されたときに送信するメッセージ登録に失敗しました
        /// </summary>
        internal const int RW_MESSAGE_OF_READER_WRITER_CONNECT_REGISTRATION_ERROR = 164;

        /// <summary>
        /// @brief リーダライタが抜かれたときに送信するメッセージ登録に失敗しました
        /// </summary>
        internal const int RW_MESSAGE_OF_READER_WRITER_PULLOUT_REGISTRATION_ERROR = 165;

        /// <summary>
        /// @brief プラグアンドプレイ監視は起動していません
        /// </summary>
        internal const int RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_NOT_STARTED = 166;

        /// <summary>
        /// @brief プラグアンドプレイ監視はすでに起動しています
        /// </summary>
        internal const int RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_ALREADY_STARTED = 167;

        /// <summary>
        /// @brief プラグアンドプレイ監視ウィンドウクラスの登録に失敗しました
        /// </summary>
        internal const int RW_WINDOW_CLASS_OF_PLUG_AND_PLAY_REGISTRATION_ERROR = 168;

        /// <summary>
        /// @brief プラグアンドプレイ監視ウィンドウの作成に失敗しました
        /// </summary>
        internal const int RW_WINDOW_OF_PLUG_AND_PLAY_CREATE_ERROR = 169;

        /// <summary>
        /// @brief GUID デバイス情報セットへのハンドルが取得できません
        /// </summary>
        internal const int RW_GUID_DEVICE_INFORMATION_SET_ERROR = 170;

        /// <summary>
        /// @brief GUID インターフェイスデータが取得できません
        /// </summary>
        internal const int RW_GUID_INTERFACE_DATA_ERROR = 171;

        /// <summary>
        /// @brief GUID シンボリック名が取得できません
        /// </summary>
        internal const int RW_GUID_SYMBOLIC_DATA_ERROR = 172;

        /// <summary>
        /// @brief この OS では実装されていいない API です
        /// </summary>
        internal const int RW_API_NOT_IMPLEMENTED_FOR_THIS_PLATHOME = 173;

        /// <summary>
        /// @brief カードのシステムコードリストの取得に失敗しました
        /// </summary>
        internal const int RW_REQUEST_SYSTEM_CODE_ERROR = 174;

        /// <summary>
        /// @brief カードのサービスコードリストの取得に失敗しました
        /// </summary>
        internal const int RW_SEARCH_SERVICE_CODE_ERROR = 175;

        /// <summary>
        /// エラーメッセージを取得する
        /// </summary>
        /// <param name="id">エラーコード</param>
        /// <returns>エラーメッセージ</returns>
        public static String GetFelicaRwErrorMessage(int id)
        {
            // Starts empty so that any code outside 100–175, such as zero or a negative value,
            // falls through the switch, and the method returns an empty string rather than
            // throwing; PrintError then prints that empty text.
            String message = "";
            // Each case label is one of the constants above, so a new code needs both a constant
            // and a case here; a constant with no case yields the empty message.
            switch (id)
            {
                // Code 100 reports no error, yet it still maps to a non-empty message, so a
                // failing call whose last error is still 100 prints this text instead of nothing.
                case FelicaRWErrors.RW_ERROR_NOT_OCCURRED:
                    message = "エラーは発生していません";
                    break;
                case FelicaRWErrors.RW_UNKNOWN_ERROR:
                    message = "未定義のエラーです";
                    break;
                case FelicaRWErrors.RW_ILLEGAL_ARGUMENT:
                    message = "関数の引数が不正です";
                    break;
                case FelicaRWErrors.RW_MEMORY_ALLOCATION_ERROR:
                    message = "メモリの確保が出来ません";
                    break;
                case FelicaRWErrors.RW_THREAD_CREATION_ERROR:
                    message = "スレッドの生成に失敗しました";
                    break;
                case FelicaRWErrors.RW_LIBRARY_NOT_INITIALIZED:
                    message = "ライブラリが初期化されていません";
                    break;
                case FelicaRWErrors.RW_LIBRARY_ALREADY_INITIALIZED:
                    message = "ライブラリは既に初期化されています";
                    break;
                case FelicaRWErrors.RW_INVALID_FILE_NAME:
                    message = "不正なファイル名が指定されました";
                    break;
                case FelicaRWErrors.RW_FILE_NOT_FOUND:
                    message = "ファイルを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_FILE_OPEN_ERROR:
                    message = "ファイルをオープンすることが出来ません";
                    break;
                case FelicaRWErrors.RW_FILE_NOT_OPENED:
                    message = "ファイルがオープンされていません";
                    break;
                case FelicaRWErrors.RW_FILE_ALREADY_OPENED:
                    message = "ファイルは既にオープンされています";
                    break;
                case FelicaRWErrors.RW_INVALID_DIRECTORY_NAME:
                    message = "不正なディレクトリ名が指定されました";
                    break;
                case FelicaRWErrors.RW_DIRECTORY_NOT_FOUND:
                    message = "ディレクトリを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_DIRECTORY_OPEN_ERROR:
                    message = "ディレクトリをオープンすることが出来ません";
                    break;
                case FelicaRWErrors.RW_DIRECTORY_NOT_OPENED:
                    message = "ディレクトリがオープンされていません";
                    break;
                case FelicaRWErrors.RW_DIRECTORY_ALREADY_OPENED:
                    message = "ディレクトリは既にオープンされています";
                    break;
                case FelicaRWErrors.RW_INVALID_COMMUNICATIONS_PORT_NAME:
                    message = "不正なポート名が指定されました";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PORT_NOT_FOUND:
                    message = "ポートを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PORT_OPEN_ERORR:
                    message = "ポートをオープンすることが出来ません";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PORT_NOT_OPENED:
                    message = "ポートがオープンされていません";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PORT_ALREADY_OPENED:
                    message = "ポートは既にオープンされています";
                    break;
                case FelicaRWErrors.RW_INVALID_TIME_OUT:
                    message = "タイムアウトの値が不正です";
                    break;
                case FelicaRWErrors.RW_INVALID_BAUD_RATE:
                    message = "ボーレートの値が不正です";
                    break;
                case FelicaRWErrors.RW_PLUGINS_HOME_DIRECTORY_NOT_SETTED:
                    message = "プラグインのホームディレクトリが設定されていません";
                    break;
                case FelicaRWErrors.RW_PLUGINS_HOME_DIRECTORY_NOT_FOUND:
                    message = "プラグインのホームディレクトリを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_PLUGINS_INITIALIZE_ERROR:
                    message = "プラグインの初期化に失敗しました";
                    break;
                case FelicaRWErrors.RW_PLUGIN_NOT_FOUND:
                    message = "プラグインを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_COMMAND_PLUGIN_NOT_FOUND:
                    message = "コマンド・プラグインを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_DEVICE_PLUGIN_NOT_FOUND:
                    message = "デバイス・プラグインを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_SECURITY_PLUGIN_NOT_FOUND:
                    message = "セキュリティ・プラグインを見つけることが出来ません";
                    break;
                case FelicaRWErrors.RW_TABLE_ACCESS_ERROR:
                    message = "テーブルへのアクセスに失敗しました";
                    break;
                case FelicaRWErrors.RW_COMMAND_NOT_FOUND:
                    message = "コマンドが見つかりません";
                    break;
                case FelicaRWErrors.RW_SCRIPT_EXECUTION_ERROR:
                    message = "スクリプトの実行に失敗しました";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PORT_INITIALIZE_ERROR:
                    message = "ポートの初期化に失敗しました";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONAS_PORT_SET_TIME_OUT_ERROR:
                    message = "ポートのタイムアウトの設定に失敗しました";
                    break;
                case FelicaRWErrors.RW_ILLEGAL_COMMUNICATIONS_PORT_STATUS:
                    message = "ポートのデバイスコントロールの設定が不正です";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PORT_MASKING_ERROR:
                    message = "ポートのマスキングに失敗しました";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONAS_PORT_PURGING_ERROR:
                    message = "ポートのパージングに失敗しました";
                    break;
                case FelicaRWErrors.RW_PLAIN_DATA_LOAD_ERROR:
                    message = "平文データの取得に失敗しました";
                    break;
                case FelicaRWErrors.RW_PLAIN_DATA_SAVE_ERROR:
                    message = "平文データの保存に失敗しました";
                    break;
                case FelicaRWErrors.RW_CIPHER_DATA_LOAD_ERROR:
                    message = "暗号文データの取得に失敗しました";
                    break;
                case FelicaRWErrors.RW_CIPHER_DATA_SAVE_ERROR:
                    message = "暗号文データの保存に失敗しました";
                    break;
                case FelicaRWErrors.RW_RANDOM_NUMBER_NOT_SETTED:
                    message = "認証に必要な乱数列がセットされていません";
                    break;
                case FelicaRWErrors.RW_TRANSACTION_ID_NOT_SETTED:
                    message = "トランザクション ID がセットされていません";
                    break;
                case FelicaRWErrors.RW_TRANSACTION_KEY_ACCESS_ERROR:
                    message = "データを暗号化するために必要なトランザクションキーの取得に失敗しました";
                    break;
                case FelicaRWErrors.RW_ILLEGAL_TRANSACTION_KEY:
                    message = "データを暗号化するために必要なトランザクションキーが不正です";
                    break;
                case FelicaRWErrors.RW_COMMUNICATIONS_PARITY_ERROR:
                    message = "コミュニケーション・パリティーのチェックで不整合が生じました";
                    break;
                case FelicaRWErrors.RW_NAK_RECEIVED:
                    message = "リーダ・ライタから NACK を受信しました";
                    break;
                case FelicaRWErrors.RW_SYNTAX_ERROR:
                    message = "リーダ・ライタからシンタックスエラーと通知されました";
                    break;
                case FelicaRWErrors.RW_ILLEGAL_PACKET_RECEIVED:
                    message = "リーダ・ライタから不正なパケットを受信しました";
                    break;
                case FelicaRWErrors.RW_SESSION_COUNT_OVER:
                    message = "一回のセッションで通信出来るシーケンスの回数を越えました";
                    break;
                case FelicaRWErrors.RW_RESPONSE_PACKET_NOT_RECEIVED:
                    message = "リーダ・ライタからの応答がありません";
                    break;
                case FelicaRWErrors.RW_DATA_SENDING_ERROR:
                    message = "リーダ・ライタへのデータの送信に失敗しました";
                    break;
                case FelicaRWErrors.RW_DATA_SENDING_TIME_OUT:
                    message = "リーダ・ライタへのデータの送信でタイムアウトしました";
                    break;
                case FelicaRWErrors.RW_DATA_RECEIVING_ERROR:
                    message = "リーダ・ライタからのデータの受信に失敗しました";
                    break;
                case FelicaRWErrors.RW_DATA_RECEIVING_TIME_OUT:
                    message = "リーダ・ライタからのデータの受信でタイムアウトしました";
                    break;
                // RW_CARD_NOT_FOUND is the one code Polling suppresses, so this message is not
                // printed when a poll simply finds no card.
                case FelicaRWErrors.RW_CARD_NOT_FOUND:
                    message = "カードを補足することが出来ませんでした";
                    break;
                case FelicaRWErrors.RW_INVALID_CARD_INDEX:
                    message = "カードのインデックスが不正なためカードの情報を取得できませんでした";
                    break;
                case FelicaRWErrors.RW_CARD_STATUS_FLAG_ERROR:
                    message = "カードからエラーのステータスフラグを受信しました";
                    break;
                case FelicaRWErrors.RW_DUMB_RESPONSE_PACKET_NOT_RECEIVED:
                    message = "コミュニケートスルーコマンドに対しての応答がありません";
                    break;
                case FelicaRWErrors.RW_USER_KEY_ERROR:
                    message = "ユーザーキーの指定方法が正しくありません";
                    break;
                case FelicaRWErrors.RW_USER_KEY_EXPIRATION:
                    message = "使用期限が切れています";
                    break;
                case FelicaRWErrors.RW_CALL_BACK_PARAMETERS_NOT_SETTED:
                    message = "コールバックパラメータが設定されていません";
                    break;
                case FelicaRWErrors.RW_MESSAGE_OF_READER_WRITER_CONNECT_REGISTRATION_ERROR:
                    message = "リーダライタが接続されたときに送信するメッセージ登録に失敗しました";
                    break;
                case FelicaRWErrors.RW_MESSAGE_OF_READER_WRITER_PULLOUT_REGISTRATION_ERROR:
                    message = "リーダライタが抜かれたときに送信するメッセージ登録に失敗しました";
                    break;
                case FelicaRWErrors.RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_NOT_STARTED:
                    message = "プラグアンドプレイ監視は起動していません";
                    break;
                case FelicaRWErrors.RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_ALREADY_STARTED:
                    message = "プラグアンドプレイ監視はすでに起動しています";
                    break;
                case FelicaRWErrors.RW_WINDOW_CLASS_OF_PLUG_AND_PLAY_REGISTRATION_ERROR:
                    message = "プラグアンドプレイ監視ウィンドウクラスの登録に失敗しました";
                    break;
                case FelicaRWErrors.RW_WINDOW_OF_PLUG_AND_PLAY_CREATE_ERROR:
                    message = "プラグアンドプレイ監視ウィンドウの作成に失敗しました";
                    break;
                case FelicaRWErrors.RW_GUID_DEVICE_INFORMATION_SET_ERROR:
                    message = "GUID デバイス情報セットへのハンドルが取得できません";
                    break;
                case FelicaRWErrors.RW_GUID_INTERFACE_DATA_ERROR:
                    message = "GUID インターフェイスデータが取得できません";
                    break;
                case FelicaRWErrors.RW_GUID_SYMBOLIC_DATA_ERROR:
                    message = "GUID シンボリック名が取得できません";
                    break;
                case FelicaRWErrors.RW_API_NOT_IMPLEMENTED_FOR_THIS_PLATHOME:
                    message = "この OS では実装されていいない API です";
                    break;
                case FelicaRWErrors.RW_REQUEST_SYSTEM_CODE_ERROR:
                    message = "カードのシステムコードリストの取得に失敗しました";
                    break;
                case FelicaRWErrors.RW_SEARCH_SERVICE_CODE_ERROR:
                    message = "カードのサービスコードリストの取得に失敗しました";
                    break;
                default:
                    break;
            }

            // The returned string is never null, so callers can print it directly.
            return message;
        }
    }

    /// <summary>
    /// felica.dll のラッパー
    /// </summary>
    public class Felica
    {
        /// <summary>
        /// Sequential layout keeps the fields in declaration order when the struct is marshalled by
        /// ref, so reordering them or adding fields changes what the native polling function reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct structure_polling
        {
            /// <summary>
            /// Points at a 2-byte unmanaged block that Polling allocates and fills; the struct
            /// carries only the address, so the block must stay allocated until the native call
            /// returns.
            /// </summary>
            public IntPtr system_code;
            public byte time_slot;
        }

        /// <summary>
        /// The native function receives these two pointers rather than inline arrays, so the card
        /// data goes into the blocks they point at; Polling supplies 8 bytes for each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct structure_card_information
        {
            /// <summary>
            /// Polling sets this to the idm block, whose 8 bytes are copied out and packed into the
            /// returned long.
            /// </summary>
            public IntPtr card_idm;
            public IntPtr card_pmm;
        }

        /// <summary>
        /// Each import uses default P/Invoke marshalling, so the bool return is read as a 4-byte
        /// Win32 BOOL where any nonzero value means true; the wrappers below treat false as failure
        /// and then query the last error.
        /// </summary>
        [DllImport("felica.dll")]
        private static extern bool initialize_library();
        [DllImport("felica.dll")]
        private static extern bool dispose_library();
        [DllImport("felica.dll")]
        private static extern bool open_reader_writer_auto();
        [DllImport("felica.dll")]
        private static extern bool close_reader_writer();
        /// <summary>
        /// Reports two codes from the last failed call; only rw_error is used by this class, since
        /// that is the numbering FelicaRWErrors translates.
        /// </summary>
        [DllImport("felica.dll")]
        private static extern bool get_last_error_types(out int felica_error, out int rw_error);
        /// <summary>
        /// Both structs are passed by ref so the native side sees the caller's values;
        /// number_of_cards is written back as a count that Polling checks against zero.
        /// </summary>
        [DllImport("felica.dll")]
        private static extern bool polling_and_get_card_information(ref structure_polling polling, out byte number_of_cards, ref structure_card_information card_information);
        /// <summary>
        /// The three text getters share the shape (StringBuilder, int) -&gt; bool, which is what
        /// lets PrintText take any of them as a Func; size tells the native side the buffer
        /// capacity.
        /// </summary>
        [DllImport("felica.dll")]
        private static extern bool get_library_version(StringBuilder version, int size);
        [DllImport("felica.dll")]
        private static extern bool get_copyright_info(StringBuilder copyright, int size);
        [DllImport("felica.dll")]
        private static extern bool get_firmware_version(StringBuilder version, int size);

        /// <summary>
        /// Used both as the StringBuilder capacity and as the size argument passed with it, so the
        /// two cannot disagree.
        /// </summary>
        private const int TextSize = 256;
        private MainForm form;

        public Felica(MainForm form)
        {
            this.form = form;
        }

        /// <summary>
        /// Returns true when the native call succeeds; on failure the right side of || runs, prints
        /// the message for the last reader/writer error and yields false, because PrintError always
        /// returns false. The three methods that follow use the same pattern.
        /// </summary>
        public bool InitLibrary()
        {
            return initialize_library() || PrintError(LastError());
        }

        /// <summary>
        /// Releases the library with the same success-or-print-and-false result; nothing in this
        /// class stops a later wrapper call from reaching the native side after disposal.
        /// </summary>
        public bool DisposeLibrary()
        {
            return dispose_library() || PrintError(LastError());
        }

        /// <summary>
        /// This class keeps no flag of whether a reader/writer is open, so Polling and the text
        /// getters go to the native side regardless and report its last error if it refuses.
        /// </summary>
        public bool OpenReaderWriterAuto()
        {
            return open_reader_writer_auto() || PrintError(LastError());
        }

        /// <summary>
        /// Same result pattern; calling it twice or before opening is left to the native side to
        /// report.
        /// </summary>
        public bool CloseReaderWriter()
        {
            return close_reader_writer() || PrintError(LastError());
        }

        /// <summary>
        /// Prints the text and returns true on success, or prints the error message and returns
        /// false; the extern method group converts to the Func that PrintText expects.
        /// </summary>
        public bool GetLibraryVersion()
        {
            return PrintText(get_library_version);
        }

        /// <summary>
        /// Same flow as GetLibraryVersion, with get_copyright_info writing into the buffer.
        /// </summary>
        public bool GetCopyrightInfo()
        {
            return PrintText(get_copyright_info);
        }

        /// <summary>
        /// Fetches and prints the firmware text through PrintText; the result is not compared with
        /// any value here.
        /// </summary>
        public bool CheckFirmwareVersion()
        {
            return PrintText(get_firmware_version);
        }

        /// <summary>
        /// カードの IDm を返す（カードが無いときは -1）
        /// </summary>
        public long Polling()
        {
            // Three unmanaged blocks hold the request's system code and the IDm and PMm the native
            // call writes; the finally block frees them, so every return path, including the early
            // -1 returns, releases them.
            IntPtr systemCode = Marshal.AllocHGlobal(2);
            IntPtr idm = Marshal.AllocHGlobal(8);
            IntPtr pmm = Marshal.AllocHGlobal(8);
            // The try begins right after the allocations, so an exception while copying,
            // marshalling or calling still reaches the frees.
            try
            {
                // Writes the two system-code bytes into the unmanaged block before the call; the
                // struct below carries only its address.
                Marshal.Copy(new byte[] { 0xff, 0xff }, 0, systemCode, 2);
                structure_polling polling = new structure_polling();
                polling.system_code = systemCode;
                polling.time_slot = 0;
                // Built fresh for each poll and pointing at this call's idm and pmm blocks, so no
                // unmanaged memory outlives the method.
                structure_card_information information = new structure_card_information();
                information.card_idm = idm;
                information.card_pmm = pmm;
                // Filled by the native call through out; it is only consulted when that call
                // returns true.
                byte numberOfCards;
                // The structs are passed by ref while their pointer fields refer to the blocks
                // above, so the card data is read from idm afterwards, not from information.
                if (!polling_and_get_card_information(ref polling, out numberOfCards, ref information))
                {
                    // Reads the last error right after the failure, before any other native call
                    // runs.
                    int rwError = LastError();
                    // カードが無いだけなら何も書かない
                    if (rwError != FelicaRWErrors.RW_CARD_NOT_FOUND)
                    {
                        // Every other code, including one with no message in the table, is printed
                        // before returning -1.
                        PrintError(rwError);
                    }
                    // Both a failed call and a zero card count end with -1; only an error other
                    // than card-not-found is printed first.
                    return -1;
                }
                // A successful call can still report zero cards; in that case idm is not read and
                // nothing is printed.
                if (numberOfCards == 0)
                {
                    return -1;
                }
                // Exactly 8 bytes are copied into a managed array before the finally block frees
                // the unmanaged memory.
                byte[] bytes = new byte[8];
                Marshal.Copy(idm, bytes, 0, 8);
                long id = 0;
                // Packs the bytes big-endian, so the first byte ends up in the top 8 bits: bytes
                // 01 02 03 04 05 06 07 08 give 0x0102030405060708.
                foreach (byte b in bytes)
                {
                    // b is an unsigned byte, so it widens to long without sign extension and the
                    // OR only sets the low 8 bits that the shift cleared.
                    id = (id << 8) | b;
                }
                // Reached only after a successful call with a nonzero card count.
                return id;
            }
            finally
            {
                // Runs after the return value is computed, so id has already been copied out of
                // idm when that block is freed.
                Marshal.FreeHGlobal(systemCode);
                Marshal.FreeHGlobal(idm);
                Marshal.FreeHGlobal(pmm);
            }
        }

        /// <summary>
        /// テキストを取得して書く（失敗したらエラーを書く）
        /// </summary>
        private bool PrintText(Func<StringBuilder, int, bool> get)
        {
            // One buffer per call; the marshaller copies the native text back into it when the
            // getter returns.
            StringBuilder text = new StringBuilder(TextSize);
            // Passing TextSize gives the native getter the same capacity the StringBuilder was
            // created with.
            if (!get(text, TextSize))
            {
                // On failure nothing from text is printed, only the error message, and the result
                // is false.
                return PrintError(LastError());
            }
            // Printed only after get returned true, so text from a failed call is never shown.
            Util.PrintMessage(text.ToString());
            return true;
        }

        /// <summary>
        /// 直前のリーダ・ライタのエラーコード
        /// </summary>
        private static int LastError()
        {
            int felicaError, rwError;
            // The first out value is discarded; callers only ever see the reader/writer code,
            // which is the numbering FelicaRWErrors maps.
            get_last_error_types(out felicaError, out rwError);
            return rwError;
        }

        /// <summary>
        /// エラーメッセージを書いて false を返す
        /// </summary>
        private bool PrintError(int rwError)
        {
            // A code with no case in FelicaRWErrors prints an empty message, since
            // GetFelicaRwErrorMessage falls back to an empty string.
            Util.PrintMessage(FelicaRWErrors.GetFelicaRwErrorMessage(rwError));
            // Returning false lets callers write native() || PrintError(...) and pass the failure
            // straight through as their own result.
            return false;
        }
    }
}
