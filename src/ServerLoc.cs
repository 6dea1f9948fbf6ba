/*
 * Holds a fixed table of message patterns and returns the one that fits a caller-supplied language
 * code. The table is keyed first by message id, then by language code. Build fills the table once,
 * through repeated Add calls, when the type is initialized. T first cleans the language code with
 * NormalizeLang, then looks up the key, then the language, then "en", and finally falls back to
 * the key itself. When arguments are supplied, T fills the pattern with string.Format. No code in
 * the class writes to the table after it is built, so lookups only read it.
 */
using System;
using System.Collections.Generic;

/// <summary>Server-emitted strings (login / kick / shutdown / guest and
/// in-game errors) resolved per the requesting account's stored language
/// preference, instead of every client deriving one string from their own
/// locale.</summary>
public static class ServerLoc
{
    /// <summary>Normalize a locale id so the table can be indexed by clean
    /// keys ("zh-CN" / "zh" / "zh-hans" -> "zh-cn"; "zh-hant" -> "zh-tw";
    /// "pt-br" / "pt-pt" -> "pt"). Empty input maps to "en".</summary>
    public static string NormalizeLang(string lang)
    {
        // Null, empty and whitespace-only codes all return here before Trim is reached, because
        // Trim on null would throw NullReferenceException. A caller passing null, "" or "   "
        // therefore gets English text.
        if (string.IsNullOrWhiteSpace(lang)) return "en";
        // Cleans the code in three steps: trim, invariant lowercase, then underscores to hyphens,
        // so " ZH_Hant " becomes "zh-hant". ToLowerInvariant keeps the result independent of the
        // server culture: "I" lowercases to "i" even under a Turkish culture, where ToLower would
        // give a dotless ı.
        lang = lang.Trim().ToLowerInvariant().Replace('_', '-');
        // Only these two exact strings are mapped. "zh-hans-cn" or "zh-sg" pass through unchanged,
        // have no column in the table, and so make T fall back to English.
        if (lang == "zh" || lang == "zh-hans") return "zh-cn";
        // Traditional script maps to the zh-tw column. "zh-hk" needs no mapping because it already
        // matches a column, while "zh-hant-hk" passes through and matches none.
        if (lang == "zh-hant") return "zh-tw";
        // Both Portuguese variants collapse into the single "pt" column: "PT_br" becomes "pt-br"
        // at the cleanup step and then "pt" here.
        if (lang == "pt-br" || lang == "pt-pt") return "pt";
        // Other codes come back cleaned but keep any region suffix. "fr-FR" becomes "fr-fr", which
        // is not a column, so T answers in English; only a bare "fr" selects French.
        return lang;
    }

    /// <summary>Resolve / format the string for the requested language,
    /// falling back to English, then to the key itself.
    ///
    /// <para>With no args the raw pattern is returned; a pattern that fails
    /// to format is returned unformatted instead of throwing
    /// FormatException.</para></summary>
    public static string T(string lang, string key, params object[] args)
    {
        // Normalizing first lets any casing or underscore form of the code reach the lowercase
        // columns that Add stored. The key, by contrast, is not normalized and must match exactly.
        lang = NormalizeLang(lang);
        // Null means "nothing found yet"; both fallbacks below test for it with IsNullOrEmpty.
        string pattern = null;
        // The key lookup is ordinal, so "Login.Wrong" misses "login.wrong". A null key makes
        // Dictionary.TryGetValue throw ArgumentNullException before any fallback runs.
        if (Table.TryGetValue(key, out Dictionary<string, string> langs))
        {
            // Falls back to the en column when the requested column is absent or holds an empty
            // value. Trace: lang "ja" stays "ja", there is no ja column, so the pattern becomes
            // the en text. If en is missing as well, TryGetValue leaves the pattern null.
            if (!langs.TryGetValue(lang, out pattern) || string.IsNullOrEmpty(pattern))
                langs.TryGetValue("en", out pattern);
        }
        // Last fallback. An unknown key, or a known key with no usable en text, returns the key
        // itself, so callers get a visible id such as "market.missing" rather than null.
        if (string.IsNullOrEmpty(pattern)) pattern = key;
        // With no arguments the pattern is returned raw, braces included: T("en",
        // "chat.not_online") returns "Player {0} is not online". A single null literal passed as
        // the argument binds as a null params array and also takes this path.
        if (args == null || args.Length == 0) return pattern;
        // string.Format fills {0}, {1} and so on from args, formatting them with the current
        // thread culture; surplus arguments are ignored. Too few arguments, such as two values for
        // the three items of craft.requires, raise FormatException, and the unformatted pattern is
        // returned instead. The bare catch also swallows any other exception, for example one
        // thrown from an argument's ToString.
        try { return string.Format(pattern, args); }
        catch { return pattern; }
    }

    /// <summary>
    /// Called only by the Table initializer inside this class. It returns the fully populated outer
    /// dictionary, with one entry per key added below.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> Build()
    {
        // The ordinal comparer makes key matching case-sensitive and culture-independent, so T
        // must be given keys spelled exactly as they are registered below.
        var t = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        // Shows the argument layout Add expects: the key, then alternating code and text. This
        // entry carries fifteen codes: en, fr, de, es, pt, it, pl, ru, tr, id, vi, th, zh-cn,
        // zh-tw and zh-hk.
        Add(t, "login.wrong",
            "en", "Error wrong login information! Try again!", "fr", "Erreur: identifiants incorrects! Reessaie!", "de", "Fehler falsche Anmeldeinformationen! Versuchen Sie es erneut!", "es", "¡Error con información de inicio de sesión incorrecta! ¡Intentar otra vez!", "pt", "Erro nas informações de login erradas! Tente novamente!", "it", "Errore informazioni di accesso errate! Riprova!", "pl", "Błąd nieprawidłowe dane logowania! Spróbuj ponownie!", "ru", "Ошибка, неправильные данные для входа! Попробуйте еще раз!", "tr", "Yanlış giriş bilgisi hatası! Tekrar deneyin!", "id", "Kesalahan informasi login salah! Coba lagi!", "vi", "Lỗi sai thông tin đăng nhập! Hãy thử lại!", "th", "เกิดข้อผิดพลาดข้อมูลการเข้าสู่ระบบผิด! ลองอีกครั้ง!",
            "zh-cn", "错误登录信息错误！再试一次！", "zh-tw", "錯誤登入資訊錯誤！再試一次！", "zh-hk", "錯誤登入資訊錯誤！再試一次！");
        // Has no format item, so the text is the same with or without arguments. T("it",
        // "login.version", 7) runs string.Format, which ignores the unused 7.
        Add(t, "login.version",
            "en", "Error login! Login is not possible on this version, please kindly wait the next update!", "fr", "Erreur: connexion impossible sur cette version, attends la prochaine mise a jour!", "de", "Fehler beim Login! Bei dieser Version ist kein Login möglich, bitte warten Sie auf das nächste Update!", "es", "¡Error al iniciar sesión! No es posible iniciar sesión en esta versión. ¡Espere la próxima actualización!", "pt", "Erro de login! O login não é possível nesta versão, por favor aguarde a próxima atualização!", "it", "Errore durante l'accesso! Il login non è possibile su questa versione, ti preghiamo gentilmente di attendere il prossimo aggiornamento!", "pl", "Błąd logowania! W tej wersji logowanie nie jest możliwe. Prosimy poczekać na następną aktualizację!", "ru", "Ошибка входа! В этой версии вход невозможен, пожалуйста, подождите следующего обновления!", "tr", "Giriş hatası! Bu versiyonda giriş yapılamıyor, lütfen bir sonraki güncellemeyi bekleyin!", "id", "Kesalahan masuk! Login tidak dapat dilakukan pada versi ini, mohon tunggu pembaruan berikutnya!", "vi", "Lỗi đăng nhập! Không thể đăng nhập trên phiên bản này, vui lòng đợi bản cập nhật tiếp theo!", "th", "เกิดข้อผิดพลาดในการเข้าสู่ระบบ! ไม่สามารถเข้าสู่ระบบได้ในเวอร์ชันนี้ โปรดรอการอัปเดตครั้งต่อไป!",
            "zh-cn", "登录错误！该版本无法登录，请等待下次更新！", "zh-tw", "登入錯誤！該版本無法登錄，請等待下次更新！", "zh-hk", "登入錯誤！該版本無法登錄，請等待下次更新！");
        // lang "es-MX" normalizes to "es-mx", which is not a column, so T returns "Error login!
        // Connection not ready yet." rather than the Spanish text.
        Add(t, "login.not_ready",
            "en", "Error login! Connection not ready yet.", "fr", "Erreur: connexion pas encore prete.", "de", "Fehler beim Login! Verbindung noch nicht bereit.", "es", "¡Error al iniciar sesión! La conexión aún no está lista.", "pt", "Erro de login! A conexão ainda não está pronta.", "it", "Errore durante l'accesso! Connessione non ancora pronta.", "pl", "Błąd logowania! Połączenie nie jest jeszcze gotowe.", "ru", "Ошибка входа! Подключение еще не готово.", "tr", "Giriş hatası! Bağlantı henüz hazır değil.", "id", "Kesalahan masuk! Koneksi belum siap.", "vi", "Lỗi đăng nhập! Kết nối chưa sẵn sàng.", "th", "เกิดข้อผิดพลาดในการเข้าสู่ระบบ! การเชื่อมต่อยังไม่พร้อม",
            "zh-cn", "登录错误！连接尚未准备好。", "zh-tw", "登入錯誤！連接尚未準備好。", "zh-hk", "登入錯誤！連接尚未準備好。");
        // Lookup is ordinal, so "login.try_again" must be passed exactly; "Login.Try_Again" finds
        // no entry, and T returns that string unchanged.
        Add(t, "login.try_again",
            "en", "Error login! Please try again!", "fr", "Erreur de connexion! Reessaie!", "de", "Fehler beim Login! Bitte versuchen Sie es erneut!", "es", "¡Error al iniciar sesión! ¡Por favor inténtalo de nuevo!", "pt", "Erro de login! Por favor, tente novamente!", "it", "Errore durante l'accesso! Per favore riprova!", "pl", "Błąd logowania! Spróbuj ponownie!", "ru", "Ошибка входа! Пожалуйста, попробуйте еще раз!", "tr", "Giriş hatası! Lütfen tekrar deneyin!", "id", "Kesalahan masuk! Silakan coba lagi!", "vi", "Lỗi đăng nhập! Vui lòng thử lại!", "th", "เกิดข้อผิดพลาดในการเข้าสู่ระบบ! โปรดลองอีกครั้ง!",
            "zh-cn", "登录错误！请再试一次！", "zh-tw", "登入錯誤！請再試一次！", "zh-hk", "登入錯誤！請再試一次！");
        // lang "pt-BR" normalizes to "pt", the only Portuguese column, and so selects the text
        // starting "Erro de login!".
        Add(t, "login.check_info",
            "en", "Error login! Please check your login informations!", "fr", "Erreur: verifie tes identifiants!", "de", "Fehler beim Login! Bitte überprüfen Sie Ihre Zugangsdaten!", "es", "¡Error al iniciar sesión! ¡Por favor verifique sus datos de inicio de sesión!", "pt", "Erro de login! Por favor, verifique suas informações de login!", "it", "Errore durante l'accesso! Controlla le tue informazioni di accesso!", "pl", "Błąd logowania! Sprawdź swoje dane logowania!", "ru", "Ошибка входа! Пожалуйста, проверьте свои данные для входа!", "tr", "Giriş hatası! Lütfen giriş bilgilerinizi kontrol edin!", "id", "Kesalahan masuk! Silakan periksa informasi login Anda!", "vi", "Lỗi đăng nhập! Vui lòng kiểm tra thông tin đăng nhập của bạn!", "th", "เกิดข้อผิดพลาดในการเข้าสู่ระบบ! กรุณาตรวจสอบข้อมูลการเข้าสู่ระบบของคุณ!",
            "zh-cn", "登录错误！请检查您的登录信息！", "zh-tw", "登入錯誤！請檢查您的登入資訊！", "zh-hk", "登入錯誤！請檢查您的登入資訊！");
        // A null lang becomes "en" in NormalizeLang, so this key then yields "Account loading
        // server issue! Please contact administrator!".
        Add(t, "login.account_load",
            "en", "Account loading server issue! Please contact administrator!", "fr", "Probleme de chargement du compte! Contacte un administrateur!", "de", "Problem mit dem Server beim Laden des Kontos! Bitte kontaktieren Sie den Administrator!", "es", "¡Problema del servidor de carga de cuenta! ¡Por favor contacte al administrador!", "pt", "Problema no servidor de carregamento de conta! Entre em contato com o administrador!", "it", "Problema del server di caricamento dell'account! Si prega di contattare l'amministratore!", "pl", "Problem z serwerem ładowania konta! Skontaktuj się z administratorem!", "ru", "Проблема с сервером загрузки аккаунта! Пожалуйста, свяжитесь с администратором!", "tr", "Hesap yükleme sunucusu sorunu! Lütfen yöneticiyle iletişime geçin!", "id", "Masalah server pemuatan akun! Silakan hubungi administrator!", "vi", "Sự cố máy chủ tải tài khoản! Vui lòng liên hệ với quản trị viên!", "th", "ปัญหาเซิร์ฟเวอร์การโหลดบัญชี! โปรดติดต่อผู้ดูแลระบบ!",
            "zh-cn", "帐户加载服务器问题！请联系管理员！", "zh-tw", "帳戶載入伺服器問題！請聯絡管理員！", "zh-hk", "帳戶載入伺服器問題！請聯絡管理員！");
        // zh-tw and zh-hk are separate columns. "zh-hant" (mapped to zh-tw) and "zh-HK"
        // (lowercased to zh-hk) each hit their own column, although the two texts here are equal.
        Add(t, "kick.elsewhere",
            "en", "Your account is online somewhere else!", "fr", "Ton compte est connecte ailleurs!", "de", "Ihr Konto ist woanders online!", "es", "¡Tu cuenta está en línea en otro lugar!", "pt", "Sua conta está online em outro lugar!", "it", "Il tuo account è online da qualche altra parte!", "pl", "Twoje konto jest online gdzie indziej!", "ru", "Ваш аккаунт онлайн где-то в другом месте!", "tr", "Hesabınız başka bir yerde çevrimiçi!", "id", "Akun Anda sedang online di tempat lain!", "vi", "Tài khoản của bạn đang trực tuyến ở một nơi khác!", "th", "บัญชีของคุณออนไลน์อยู่ที่อื่น!",
            "zh-cn", "您的帐户在其他地方在线！", "zh-tw", "您的帳戶在其他地方線上！", "zh-hk", "您的帳戶在其他地方線上！");
        // lang "zh_CN" has its underscore replaced and is lowercased to "zh-cn", which selects
        // this entry's Simplified Chinese value.
        Add(t, "kick.disturbed",
            "en", "Error Connection has been disturbed", "fr", "Erreur: connexion interrompue", "de", "Fehler Verbindung wurde gestört", "es", "Error La conexión ha sido interrumpida", "pt", "Erro A conexão foi perturbada", "it", "Errore La connessione è stata disturbata", "pl", "Błąd Połączenie zostało zakłócone", "ru", "Ошибка Соединение прервано", "tr", "Hata Bağlantı bozuldu", "id", "Kesalahan Koneksi terganggu", "vi", "Lỗi Kết nối bị gián đoạn", "th", "เกิดข้อผิดพลาดในการเชื่อมต่อถูกรบกวน",
            "zh-cn", "错误 连接已受到干扰", "zh-tw", "錯誤 連線已受到干擾", "zh-hk", "錯誤 連線已受到干擾");
        // There is no format item, so T's output is the stored text of the resolved column whether
        // or not arguments are passed.
        Add(t, "shutdown.message",
            "en", "Server is shutting down. Your progress has been saved.", "fr", "Le serveur s arrete. Ta progression a ete sauvegardee.", "de", "Der Server wird heruntergefahren. Ihr Fortschritt wurde gespeichert.", "es", "El servidor se está cerrando. Tu progreso ha sido guardado.", "pt", "O servidor está sendo desligado. Seu progresso foi salvo.", "it", "Il server è in fase di spegnimento. I tuoi progressi sono stati salvati.", "pl", "Serwer jest wyłączany. Twoje postępy zostały zapisane.", "ru", "Сервер отключается. Ваш прогресс сохранен.", "tr", "Sunucu kapatılıyor. İlerlemeniz kaydedildi.", "id", "Server dimatikan. Kemajuan Anda telah disimpan.", "vi", "Máy chủ đang tắt. Tiến trình của bạn đã được lưu.", "th", "เซิร์ฟเวอร์กำลังปิดตัวลง บันทึกความคืบหน้าของคุณแล้ว",
            "zh-cn", "服务器正在关闭。您的进度已保存。", "zh-tw", "伺服器正在關閉。您的進度已儲存。", "zh-hk", "伺服器正在關閉。您的進度已儲存。");
        // The seconds count sits in the key and the text, not in a {0} item, so each countdown
        // step is its own entry. T("en", "shutdown.restart_4") finds no entry and returns
        // "shutdown.restart_4".
        Add(t, "shutdown.restart_3",
            "en", "Server restart in 3 seconds...", "fr", "Redemarrage du serveur dans 3 secondes...", "de", "Serverneustart in 3 Sekunden...", "es", "Reinicio del servidor en 3 segundos...", "pt", "Reinicialização do servidor em 3 segundos...", "it", "Riavvio del server tra 3 secondi...", "pl", "Ponowne uruchomienie serwera za 3 sekundy...", "ru", "Перезапуск сервера через 3 секунды...", "tr", "Sunucu 3 saniye içinde yeniden başlatılıyor...", "id", "Server dimulai ulang dalam 3 detik...", "vi", "Máy chủ khởi động lại sau 3 giây...", "th", "เซิร์ฟเวอร์รีสตาร์ทใน 3 วินาที...",
            "zh-cn", "3秒后服务器重启...", "zh-tw", "3秒後伺服器重啟...", "zh-hk", "3秒後伺服器重啟...");
        // Same shape as the three-second entry, with 2 written into each text. Any arguments given
        // to T for this key are dropped by string.Format.
        Add(t, "shutdown.restart_2",
            "en", "Server restart in 2 seconds...", "fr", "Redemarrage du serveur dans 2 secondes...", "de", "Serverneustart in 2 Sekunden...", "es", "Reinicio del servidor en 2 segundos...", "pt", "Reinicialização do servidor em 2 segundos...", "it", "Riavvio del server tra 2 secondi...", "pl", "Ponowne uruchomienie serwera za 2 sekundy...", "ru", "Перезапуск сервера через 2 секунды...", "tr", "Sunucu 2 saniye içinde yeniden başlatılıyor...", "id", "Server dimulai ulang dalam 2 detik...", "vi", "Máy chủ khởi động lại sau 2 giây...", "th", "เซิร์ฟเวอร์รีสตาร์ทใน 2 วินาที...",
            "zh-cn", "2秒后服务器重启...", "zh-tw", "2秒後伺服器重啟...", "zh-hk", "2秒後伺服器重啟...");
        // The singular wording ("1 second", "1 seconde", "1 Sekunde") differs from the plural
        // entries. A single numeric placeholder in these patterns could not produce that
        // difference.
        Add(t, "shutdown.restart_1",
            "en", "Server restart in 1 second...", "fr", "Redemarrage du serveur dans 1 seconde...", "de", "Serverneustart in 1 Sekunde...", "es", "Reinicio del servidor en 1 segundo...", "pt", "Reinicialização do servidor em 1 segundo...", "it", "Riavvio del server tra 1 secondo...", "pl", "Ponowne uruchomienie serwera za 1 sekundę...", "ru", "Перезапуск сервера через 1 секунду...", "tr", "Sunucu 1 saniye içinde yeniden başlatılıyor...", "id", "Server dimulai ulang dalam 1 detik...", "vi", "Máy chủ khởi động lại sau 1 giây...", "th", "เซิร์ฟเวอร์รีสตาร์ทใน 1 วินาที...",
            "zh-cn", "服务器1秒后重新启动...", "zh-tw", "伺服器1秒後重新啟動...", "zh-hk", "伺服器1秒後重新啟動...");
        // lang "th-TH" normalizes to "th-th", which is not a column, so it falls back to "Saving
        // all player data..."; a bare "th" returns the Thai value.
        Add(t, "shutdown.saving",
            "en", "Saving all player data...", "fr", "Sauvegarde des joueurs...", "de", "Alle Spielerdaten werden gespeichert...", "es", "Guardando todos los datos del jugador...", "pt", "Salvando todos os dados do jogador...", "it", "Salvataggio di tutti i dati del giocatore...", "pl", "Zapisywanie wszystkich danych gracza...", "ru", "Сохранение всех данных игрока...", "tr", "Tüm oyuncu verileri kaydediliyor...", "id", "Menyimpan semua data pemain...", "vi", "Đang lưu tất cả dữ liệu người chơi...", "th", "กำลังบันทึกข้อมูลผู้เล่นทั้งหมด...",
            "zh-cn", "保存所有玩家数据...", "zh-tw", "儲存所有玩家資料...", "zh-hk", "儲存所有玩家資料...");
        // T("de", "shutdown.saved") returns "Alle Daten gespeichert. Verbindung trennen..."
        // directly, because the de column exists and is non-empty.
        Add(t, "shutdown.saved",
            "en", "All data saved. Disconnecting...", "fr", "Donnees sauvegardees. Deconnexion...", "de", "Alle Daten gespeichert. Verbindung trennen...", "es", "Todos los datos guardados. Desconectando...", "pt", "Todos os dados salvos. Desconectando...", "it", "Tutti i dati salvati. Disconnessione...", "pl", "Wszystkie dane zapisane. Rozłączanie...", "ru", "Все данные сохранены. Отключение...", "tr", "Tüm veriler kaydedildi. Bağlantı kesiliyor...", "id", "Semua data disimpan. Memutuskan sambungan...", "vi", "Tất cả dữ liệu đã được lưu. Đang ngắt kết nối...", "th", "บันทึกข้อมูลทั้งหมดแล้ว กำลังยกเลิกการเชื่อมต่อ...",
            "zh-cn", "所有数据已保存。正在断开连接...", "zh-tw", "所有資料已儲存。正在斷開連接...", "zh-hk", "所有資料已儲存。正在斷開連接...");
        // A short label rather than a sentence. The pattern has no {0}, so any joining with a name
        // or number has to happen outside T.
        Add(t, "guest.prefix",
            "en", "Tourist", "fr", "Touriste", "de", "Tourist", "es", "Turístico", "pt", "Turista", "it", "Turista", "pl", "Turystyczny", "ru", "Туристический", "tr", "Turist", "id", "Turis", "vi", "Du khách", "th", "นักท่องเที่ยว",
            "zh-cn", "游客", "zh-tw", "遊客", "zh-hk", "遊客");
        // lang "FR" lowercases to "fr" before lookup, so an uppercase code still reaches "Tu es
        // mute, reessaie plus tard!".
        Add(t, "chat.muted",
            "en", "You are muted, try again later!", "fr", "Tu es mute, reessaie plus tard!", "de", "Sie sind stummgeschaltet. Versuchen Sie es später noch einmal!", "es", "Estás silenciado, ¡inténtalo de nuevo más tarde!", "pt", "Você está silenciado. Tente novamente mais tarde!", "it", "L'audio è disattivato, riprova più tardi!", "pl", "Zostałeś wyciszony, spróbuj ponownie później!", "ru", "У вас отключен звук. Повторите попытку позже!", "tr", "Sessize alındınız, daha sonra tekrar deneyin!", "id", "Anda dibisukan, coba lagi nanti!", "vi", "Bạn đang bị tắt tiếng, hãy thử lại sau!", "th", "คุณถูกปิดเสียงอยู่ โปรดลองอีกครั้งในภายหลัง!",
            "zh-cn", "您已静音，请稍后重试！", "zh-tw", "您已靜音，請稍後重試！", "zh-hk", "您已靜音，請稍後重試！");
        // One format item. T("de", "chat.not_online", "Player7") gives "Spieler Player7 ist nicht
        // online"; with no arguments the "{0}" stays in the returned text.
        Add(t, "chat.not_online",
            "en", "Player {0} is not online", "fr", "Le joueur {0} n est pas en ligne", "de", "Spieler {0} ist nicht online", "es", "El jugador {0} no está en línea", "pt", "O jogador {0} não está online", "it", "Il giocatore {0} non è online", "pl", "Gracz {0} nie jest online", "ru", "Игрок {0} не в сети", "tr", "{0} Oyuncu çevrimiçi değil", "id", "Pemain {0} tidak online", "vi", "Người chơi {0} không trực tuyến", "th", "ผู้เล่น {0} ไม่ได้ออนไลน์",
            "zh-cn", "玩家{0}不在线", "zh-tw", "玩家{0}不在線", "zh-hk", "玩家{0}不在線");
        // Unlike chat.not_online this entry has no placeholder, so a name passed as an argument is
        // ignored by string.Format and does not appear.
        Add(t, "chat.username_offline",
            "en", "Username isn't online!", "fr", "Ce joueur n'est pas en ligne!", "de", "Benutzername ist nicht online!", "es", "¡El nombre de usuario no está en línea!", "pt", "O nome de usuário não está online!", "it", "Il nome utente non è online!", "pl", "Nazwa użytkownika nie jest online!", "ru", "Имя пользователя не в сети!", "tr", "Kullanıcı adı çevrimiçi değil!", "id", "Nama pengguna tidak online!", "vi", "Tên người dùng không trực tuyến!", "th", "ชื่อผู้ใช้ไม่ได้ออนไลน์!",
            "zh-cn", "用户名不在线！", "zh-tw", "用戶名不在線！", "zh-hk", "用戶名不在線！");
        // Dots and underscores in keys are part of the ordinal match, so "trade-guest" is a
        // different key and T returns it unchanged.
        Add(t, "trade.guest",
            "en", "Create an account to trade.", "fr", "Cree un compte pour echanger.", "de", "Erstellen Sie ein Konto, um zu handeln.", "es", "Cree una cuenta para operar.", "pt", "Crie uma conta para negociar.", "it", "Crea un account per fare trading.", "pl", "Utwórz konto, aby handlować.", "ru", "Создайте учетную запись для торговли.", "tr", "Ticaret yapmak için bir hesap oluşturun.", "id", "Buat akun untuk berdagang.", "vi", "Tạo một tài khoản để giao dịch.", "th", "สร้างบัญชีเพื่อการค้า",
            "zh-cn", "创建一个账户进行交易。", "zh-tw", "建立一個帳戶進行交易。", "zh-hk", "建立一個帳戶進行交易。");
        // lang "vi" returns the Vietnamese value. NormalizeLang has no regional mapping for vi, so
        // "vi-VN" becomes "vi-vn" and falls back to English.
        Add(t, "trade.reject_no_offer",
            "en", "Trade rejected: no active offer.", "fr", "Echange refuse: aucune offre active.", "de", "Handel abgelehnt: kein aktives Angebot.", "es", "Comercio rechazado: no hay oferta activa.", "pt", "Negociação rejeitada: nenhuma oferta ativa.", "it", "Commercio rifiutato: nessuna offerta attiva.", "pl", "Transakcja odrzucona: brak aktywnej oferty.", "ru", "Сделка отклонена: нет активного предложения.", "tr", "Takas reddedildi: Aktif teklif yok.", "id", "Perdagangan ditolak: tidak ada penawaran aktif.", "vi", "Giao dịch bị từ chối: không có đề nghị nào có hiệu lực.", "th", "การค้าถูกปฏิเสธ: ไม่มีข้อเสนอที่ใช้งานอยู่",
            "zh-cn", "交易被拒绝：无有效报价。", "zh-tw", "交易被拒絕：無有效報價。", "zh-hk", "交易被拒絕：無有效報價。");
        // With lang "tr", T returns "Ticaret reddedildi: veriler değişti." as stored. Any Turkish
        // casing rules apply only to the code, which the invariant lowercasing handles.
        Add(t, "trade.reject_changed",
            "en", "Trade rejected: data changed.", "fr", "Echange refuse: donnees modifiees.", "de", "Handel abgelehnt: Daten geändert.", "es", "Comercio rechazado: datos modificados.", "pt", "Negociação rejeitada: dados alterados.", "it", "Commercio rifiutato: dati modificati.", "pl", "Transakcja odrzucona: dane zmienione.", "ru", "Сделка отклонена: данные изменены.", "tr", "Ticaret reddedildi: veriler değişti.", "id", "Perdagangan ditolak: data diubah.", "vi", "Giao dịch bị từ chối: dữ liệu đã thay đổi.", "th", "การแลกเปลี่ยนถูกปฏิเสธ: ข้อมูลมีการเปลี่ยนแปลง",
            "zh-cn", "交易被拒绝：数据已更改。", "zh-tw", "交易被拒絕：數據已更改。", "zh-hk", "交易被拒絕：數據已更改。");
        // Codes are compared after lowercasing, so "ID" sent by a client reaches the id column and
        // returns "Bahan-bahannya hilang.".
        Add(t, "craft.missing_ingredients",
            "en", "Missing ingredients.", "fr", "Ingredients manquants.", "de", "Fehlende Zutaten.", "es", "Ingredientes que faltan.", "pt", "Faltam ingredientes.", "it", "Ingredienti mancanti.", "pl", "Brakujące składniki.", "ru", "Недостающие ингредиенты.", "tr", "Eksik malzemeler.", "id", "Bahan-bahannya hilang.", "vi", "Thiếu thành phần.", "th", "ส่วนผสมที่ขาดหายไป",
            "zh-cn", "缺少成分。", "zh-tw", "缺少成分。", "zh-hk", "缺少成分。");
        // A separate key from market.not_enough_gold even where the wording is close. Editing one
        // entry leaves the other untouched, because each key owns its own inner dictionary.
        Add(t, "craft.not_enough_money",
            "en", "Not enough money.", "fr", "Pas assez d'argent.", "de", "Nicht genug Geld.", "es", "Hace falta dinero.", "pt", "Não há dinheiro suficiente.", "it", "Non abbastanza soldi.", "pl", "Za mało pieniędzy.", "ru", "Недостаточно денег.", "tr", "Yeterli para yok.", "id", "Tidak cukup uang.", "vi", "Không đủ tiền.", "th", "เงินไม่พอ.",
            "zh-cn", "钱不够。", "zh-tw", "錢不夠。", "zh-hk", "錢不夠。");
        // Has no arguments. craft.requires below is the entry that carries the required and
        // current numbers.
        Add(t, "craft.locked_profession",
            "en", "Locked by profession level.", "fr", "Verrouille par le niveau de metier.", "de", "Gesperrt nach Berufsstufe.", "es", "Bloqueado por nivel de profesión.", "pt", "Bloqueado por nível de profissão.", "it", "Bloccato per livello professionale.", "pl", "Zablokowane według poziomu profesji.", "ru", "Заблокировано по уровню профессии.", "tr", "Meslek düzeyine göre kilitlendi.", "id", "Dikunci berdasarkan tingkat profesi.", "vi", "Bị khóa theo cấp độ nghề nghiệp.", "th", "ล็อคตามระดับอาชีพ",
            "zh-cn", "按职业等级锁定。", "zh-tw", "按職業等級鎖定。", "zh-hk", "按職業等級鎖定。");
        // Three format items. T("en", "craft.requires", "Smithing", 5, 3) yields "Requires
        // Smithing 5 (you: 3)". With only two arguments, string.Format throws FormatException,
        // which T catches, returning "Requires {0} {1} (you: {2})".
        Add(t, "craft.requires",
            "en", "Requires {0} {1} (you: {2})", "fr", "Necessite {0} {1} (toi: {2})", "de", "Erfordert {0} {1} (Sie: {2})", "es", "Requiere {0} {1} (tú: {2})", "pt", "Requer {0} {1} (você: {2})", "it", "Richiede {0} {1} (tu: {2})", "pl", "Wymaga {0} {1} (ty: {2})", "ru", "Требуется {0} {1} (вы: {2})", "tr", "{0} {1} gerektirir (siz: {2})", "id", "Membutuhkan {0} {1} (Anda: {2})", "vi", "Yêu cầu {0} {1} (bạn: {2})", "th", "ต้องการ {0} {1} (คุณ: {2})",
            "zh-cn", "需要 {0} {1}（您：{2}）", "zh-tw", "需要 {0} {1}（您：{2}）", "zh-hk", "需要 {0} {1}（您：{2}）");
        // T("fr", "profession.level_up", "Farming", 10) gives "Farming atteint le niveau 10!".
        // Numbers are formatted with the thread's current culture, not the requested language.
        Add(t, "profession.level_up",
            "en", "{0} reached level {1}!", "fr", "{0} atteint le niveau {1}!", "de", "{0} hat Level {1} erreicht!", "es", "¡{0} alcanzó el nivel {1}!", "pt", "{0} alcançou o nível {1}!", "it", "{0} ha raggiunto il livello {1}!", "pl", "{0} osiągnął poziom {1}!", "ru", "{0} достиг уровня {1}!", "tr", "{0}, {1}. seviyeye ulaştı!", "id", "{0} mencapai level {1}!", "vi", "{0} đã đạt cấp độ {1}!", "th", "{0} ถึงระดับ {1}!",
            "zh-cn", "{0}达到等级{1}！", "zh-tw", "{0}達到等級{1}！", "zh-hk", "{0}達到等級{1}！");
        // lang "it-CH" normalizes to "it-ch", which has no column, so "Invalid cast" is returned
        // instead of the Italian text.
        Add(t, "spell.invalid",
            "en", "Invalid cast", "fr", "Casting invalide", "de", "Ungültige Besetzung", "es", "reparto no válido", "pt", "Elenco inválido", "it", "Cast non valido", "pl", "Nieprawidłowa obsada", "ru", "Неверный состав", "tr", "Geçersiz yayın", "id", "Pemeran tidak valid", "vi", "Diễn viên không hợp lệ", "th", "นักแสดงไม่ถูกต้อง",
            "zh-cn", "无效演员表", "zh-tw", "無效演員表", "zh-hk", "無效演員表");
        // A whitespace-only lang hits the "en" return in NormalizeLang before any trimming, giving
        // "Create an account to play".
        Add(t, "spell.guest",
            "en", "Create an account to play", "fr", "Cree un compte pour jouer", "de", "Erstellen Sie ein Konto zum Spielen", "es", "Crea una cuenta para jugar", "pt", "Crie uma conta para jogar", "it", "Crea un account per giocare", "pl", "Utwórz konto, aby grać", "ru", "Создайте учетную запись для игры", "tr", "Oynamak için bir hesap oluşturun", "id", "Buat akun untuk bermain", "vi", "Tạo tài khoản để chơi", "th", "สร้างบัญชีเพื่อเล่น",
            "zh-cn", "创建一个帐户来玩", "zh-tw", "建立一個帳戶來玩", "zh-hk", "建立一個帳戶來玩");
        // The table is flat; prefixes are only part of the key text. "spell.unknown" and
        // "skill.unknown" are therefore unrelated entries with independent translations.
        Add(t, "spell.unknown",
            "en", "Unknown spell", "fr", "Sort inconnu", "de", "Unbekannter Zauber", "es", "Hechizo desconocido", "pt", "Feitiço desconhecido", "it", "Incantesimo sconosciuto", "pl", "Nieznane zaklęcie", "ru", "Неизвестное заклинание", "tr", "Bilinmeyen büyü", "id", "Mantra tidak diketahui", "vi", "Phép thuật không xác định", "th", "คาถาที่ไม่รู้จัก",
            "zh-cn", "未知咒语", "zh-tw", "未知咒語", "zh-hk", "未知咒語");
        // The zh-tw and zh-hk values are equal. Keeping both columns means a "zh-hk" request gets
        // Chinese text here rather than falling back to English.
        Add(t, "spell.client_action",
            "en", "Client action", "fr", "Action du client", "de", "Kundenaktion", "es", "Acción del cliente", "pt", "Ação do cliente", "it", "Azione del cliente", "pl", "Akcja klienta", "ru", "Действия клиента", "tr", "İstemci eylemi", "id", "Tindakan klien", "vi", "Hành động của khách hàng", "th", "การกระทำของลูกค้า",
            "zh-cn", "客户行动", "zh-tw", "客戶行動", "zh-hk", "客戶行動");
        // lang "zh" maps to zh-cn in NormalizeLang, so this key returns "锁定" for a bare "zh" code.
        Add(t, "spell.locked",
            "en", "Locked", "fr", "Fermé", "de", "Gesperrt", "es", "bloqueado", "pt", "Bloqueado", "it", "Bloccato", "pl", "Zamknięty", "ru", "Заблокировано", "tr", "Kilitli", "id", "Terkunci", "vi", "Đã khóa", "th", "ล็อคแล้ว",
            "zh-cn", "锁定", "zh-tw", "鎖定", "zh-hk", "鎖定");
        // T uses only the key string and the resolved column; "spell.energy" with "de" returns
        // "Energie", and with "es" it returns "Energía".
        Add(t, "spell.energy",
            "en", "Cooldown", "fr", "Recharge", "de", "Energie", "es", "Energía", "pt", "Energia", "it", "Energia", "pl", "Energia", "ru", "Энергия", "tr", "Enerji", "id", "Energi", "vi", "Năng lượng", "th", "พลังงาน",
            "zh-cn", "活力", "zh-tw", "活力", "zh-hk", "活力");
        // lang "ru-RU" normalizes to "ru-ru", which is not a column, so it falls back to "Need
        // target"; a bare "ru" returns "Нужна цель".
        Add(t, "spell.need_target",
            "en", "Need target", "fr", "Cible requise", "de", "Brauchen Sie ein Ziel", "es", "Necesita objetivo", "pt", "Precisa de alvo", "it", "Hai bisogno di un obiettivo", "pl", "Potrzebny cel", "ru", "Нужна цель", "tr", "Hedefe ihtiyaç var", "id", "Butuh sasaran", "vi", "Cần mục tiêu", "th", "ต้องการเป้าหมาย",
            "zh-cn", "需要目标", "zh-tw", "需要目標", "zh-hk", "需要目標");
        // If this entry had no en value, a request in a language without its own column would get
        // "spell.unhandled" back, because the last fallback applies once the en lookup fails.
        Add(t, "spell.unhandled",
            "en", "Unhandled spell", "fr", "Sort non géré", "de", "Unbehandelter Zauber", "es", "Hechizo no controlado", "pt", "Feitiço não tratado", "it", "Incantesimo non gestito", "pl", "Nieobsługiwane zaklęcie", "ru", "Необработанное заклинание", "tr", "İşlenmeyen büyü", "id", "Mantra yang tidak tertangani", "vi", "Phép thuật chưa được xử lý", "th", "คาถาที่ไม่สามารถจัดการได้",
            "zh-cn", "未处理的咒语", "zh-tw", "未處理的咒語", "zh-hk", "未處理的咒語");
        // No format item, so T returns the resolved text as stored, and any arguments are dropped.
        Add(t, "market.guest",
            "en", "Create an account to use the marketplace.", "fr", "Cree un compte pour utiliser le marche.", "de", "Erstellen Sie ein Konto, um den Marktplatz zu nutzen.", "es", "Cree una cuenta para utilizar el mercado.", "pt", "Crie uma conta para usar o marketplace.", "it", "Crea un account per utilizzare il mercato.", "pl", "Utwórz konto, aby korzystać z rynku.", "ru", "Создайте учетную запись для использования торговой площадки.", "tr", "Pazar yerini kullanmak için bir hesap oluşturun.", "id", "Buat akun untuk menggunakan pasar.", "vi", "Tạo một tài khoản để sử dụng thị trường.", "th", "สร้างบัญชีเพื่อใช้ตลาด",
            "zh-cn", "创建一个帐户以使用市场。", "zh-tw", "建立一個帳戶以使用市場。", "zh-hk", "建立一個帳戶以使用市場。");
        // A one-word entry; in zh-cn it returns "无效的", and the same text applies however the
        // caller cases "zh-CN".
        Add(t, "market.invalid",
            "en", "Invalid", "fr", "Invalide", "de", "Ungültig", "es", "Inválido", "pt", "Inválido", "it", "Non valido", "pl", "Nieważny", "ru", "Неверный", "tr", "Geçersiz", "id", "Tidak sah", "vi", "Không hợp lệ", "th", "ไม่ถูกต้อง",
            "zh-cn", "无效的", "zh-tw", "無效的", "zh-hk", "無效的");
        // T("en", "market.full", 20) gives "Marketplace full (20 slots)". The zh-cn value puts {0}
        // inside full-width parentheses, which string.Format fills the same way.
        Add(t, "market.full",
            "en", "Marketplace full ({0} slots)", "fr", "Marche plein ({0} places)", "de", "Marktplatz voll ({0} Plätze)", "es", "Mercado lleno ({0} espacios)", "pt", "Mercado cheio ({0} espaços)", "it", "Marketplace pieno ({0} slot)", "pl", "Rynek zapełniony ({0} miejsc)", "ru", "Торговая площадка заполнена ({0} слотов)", "tr", "Pazar yeri dolu ({0} yuva)", "id", "Pasar penuh ({0} slot)", "vi", "Thị trường đã đầy ({0} vị trí)", "th", "ตลาดเต็ม ({0} ช่อง)",
            "zh-cn", "市场已满（{0} 个插槽）", "zh-tw", "市場已滿（{0} 個插槽）", "zh-hk", "市場已滿（{0} 個插槽）");
        // With lang "pl" the result is "Za mało przedmiotów"; a "pl-PL" code falls back to "Not
        // enough items".
        Add(t, "market.not_enough_items",
            "en", "Not enough items", "fr", "Pas assez d'objets", "de", "Nicht genügend Artikel", "es", "No hay suficientes artículos", "pt", "Itens insuficientes", "it", "Articoli insufficienti", "pl", "Za mało przedmiotów", "ru", "Недостаточно предметов", "tr", "Yeterli öğe yok", "id", "Item tidak cukup", "vi", "Không đủ vật phẩm", "th", "ของไม่พอ",
            "zh-cn", "没有足够的物品", "zh-tw", "沒有足夠的物品", "zh-hk", "沒有足夠的物品");
        // The fee goes in {0}: T("en", "market.fee", 1500) gives "Not enough gold for listing fee
        // (1500)". A decimal fee such as 1500.5 is rendered with the current thread culture's
        // separator, whatever the requested language.
        Add(t, "market.fee",
            "en", "Not enough gold for listing fee ({0})", "fr", "Pas assez d'or pour les frais ({0})", "de", "Nicht genug Gold für die Listungsgebühr ({0})", "es", "No hay suficiente oro para la tarifa de cotización ({0})", "pt", "Ouro insuficiente para a taxa de listagem ({0})", "it", "Oro insufficiente per la tariffa di quotazione ({0})", "pl", "Za mało złota na opłatę za wystawienie ({0})", "ru", "Недостаточно золота для оплаты листинговой платы ({0})", "tr", "Listeleme ücreti için yeterli altın yok ({0})", "id", "Emas tidak cukup untuk biaya pencatatan ({0})", "vi", "Không đủ vàng để nộp phí niêm yết ({0})", "th", "ทองไม่เพียงพอสำหรับค่าธรรมเนียมการจดทะเบียน ({0})",
            "zh-cn", "没有足够的黄金来支付上市费用 ({0})", "zh-tw", "沒有足夠的黃金來支付上市費用 ({0})", "zh-hk", "沒有足夠的黃金來支付上市費用 ({0})");
        // A plain error label with no arguments; a lookup in any language without a column returns
        // "DB error".
        Add(t, "market.db",
            "en", "DB error", "fr", "Erreur de base de données", "de", "DB-Fehler", "es", "error de base de datos", "pt", "Erro de banco de dados", "it", "Errore DB", "pl", "Błąd bazy danych", "ru", "Ошибка БД", "tr", "Veritabanı hatası", "id", "kesalahan DB", "vi", "lỗi cơ sở dữ liệu", "th", "ข้อผิดพลาดฐานข้อมูล",
            "zh-cn", "数据库错误", "zh-tw", "資料庫錯誤", "zh-hk", "資料庫錯誤");
        // T("es", "market.unavailable") returns "Listado no disponible" because the es column is
        // present and non-empty.
        Add(t, "market.unavailable",
            "en", "Listing unavailable", "fr", "Annonce indisponible", "de", "Eintrag nicht verfügbar", "es", "Listado no disponible", "pt", "Listagem indisponível", "it", "Annuncio non disponibile", "pl", "Lista niedostępna", "ru", "Объявление недоступно", "tr", "Listeleme mevcut değil", "id", "Daftar tidak tersedia", "vi", "Danh sách không có sẵn", "th", "รายชื่อไม่พร้อมใช้งาน",
            "zh-cn", "无法列出清单", "zh-tw", "無法列出清單", "zh-hk", "無法列出清單");
        // Has no placeholder, so the listing's own details cannot be inserted through T for this
        // key.
        Add(t, "market.own",
            "en", "Cannot buy your own listing", "fr", "Tu ne peux pas acheter ta propre annonce", "de", "Ihr eigener Eintrag kann nicht gekauft werden", "es", "No puedes comprar tu propio anuncio", "pt", "Não é possível comprar sua própria listagem", "it", "Impossibile acquistare la tua inserzione", "pl", "Nie można kupić własnej aukcji", "ru", "Невозможно купить собственное объявление", "tr", "Kendi listenizi satın alamıyorsunuz", "id", "Tidak dapat membeli listing Anda sendiri", "vi", "Không thể mua danh sách của riêng bạn", "th", "ไม่สามารถซื้อรายชื่อของคุณเองได้",
            "zh-cn", "无法购买自己的列表", "zh-tw", "無法購買自己的列表", "zh-hk", "無法購買自己的列表");
        // The Thai value ends with "." after the text and is returned exactly as stored, since T
        // does not edit patterns.
        Add(t, "market.not_enough_gold",
            "en", "Not enough gold", "fr", "Pas assez d'or", "de", "Nicht genug Gold", "es", "No hay suficiente oro", "pt", "Não há ouro suficiente", "it", "Non abbastanza oro", "pl", "Za mało złota", "ru", "Недостаточно золота", "tr", "Yeterli altın yok", "id", "Emas tidak cukup", "vi", "Không đủ vàng", "th", "ทองไม่พอ.",
            "zh-cn", "金币不够", "zh-tw", "金幣不夠", "zh-hk", "金幣不夠");
        // "market.not_found" is unrelated to pet.not_found or guild.not_found; each key keeps its
        // own texts, and the ordinal key match never confuses them.
        Add(t, "market.not_found",
            "en", "Not found", "fr", "Pas trouvé", "de", "Nicht gefunden", "es", "Extraviado", "pt", "Não encontrado", "it", "Non trovato", "pl", "Nie znaleziono", "ru", "Не найдено", "tr", "Bulunamadı", "id", "Tidak ditemukan", "vi", "Không tìm thấy", "th", "ไม่พบ",
            "zh-cn", "未找到", "zh-tw", "未找到", "zh-hk", "未找到");
        // lang "de_DE" becomes "de-de", which has no column, so the result is "Not your listing"
        // rather than "Nicht Ihr Eintrag".
        Add(t, "market.not_yours",
            "en", "Not your listing", "fr", "Ce n'est pas ton annonce", "de", "Nicht Ihr Eintrag", "es", "No es tu listado", "pt", "Não é sua listagem", "it", "Non la tua inserzione", "pl", "Nie twój wpis", "ru", "Не ваше объявление", "tr", "Sizin listeniz değil", "id", "Bukan daftar Anda", "vi", "Không phải danh sách của bạn", "th", "ไม่ใช่รายการของคุณ",
            "zh-cn", "不是您的列表", "zh-tw", "不是您的列表", "zh-hk", "不是您的列表");
        // No format item. T("id", "market.cannot_reclaim") returns "Tidak dapat diklaim kembali"
        // unchanged.
        Add(t, "market.cannot_reclaim",
            "en", "Cannot reclaim", "fr", "Impossible de recuperer", "de", "Kann nicht zurückgefordert werden", "es", "No se puede reclamar", "pt", "Não é possível recuperar", "it", "Impossibile reclamare", "pl", "Nie można odzyskać", "ru", "Невозможно вернуть", "tr", "Geri alınamıyor", "id", "Tidak dapat diklaim kembali", "vi", "Không thể lấy lại", "th", "ไม่สามารถเรียกคืนได้",
            "zh-cn", "无法回收", "zh-tw", "無法回收", "zh-hk", "無法回收");
        // Shares its last word with spell.unknown but is a separate entry, so changing either
        // one's text affects only that key.
        Add(t, "skill.unknown",
            "en", "Unknown skill", "fr", "Compétence inconnue", "de", "Unbekannte Fähigkeit", "es", "Habilidad desconocida", "pt", "Habilidade desconhecida", "it", "Abilità sconosciuta", "pl", "Nieznana umiejętność", "ru", "Неизвестный навык", "tr", "Bilinmeyen beceri", "id", "Keterampilan tidak diketahui", "vi", "Kỹ năng không xác định", "th", "ทักษะที่ไม่รู้จัก",
            "zh-cn", "未知技能", "zh-tw", "未知技能", "zh-hk", "未知技能");
        // The text carries no count. A caller wanting the remaining number shown would need a
        // pattern with {0}, as skill.reset has.
        Add(t, "skill.no_points",
            "en", "No skill points left", "fr", "Plus de points de competence", "de", "Keine Fertigkeitspunkte übrig", "es", "No quedan puntos de habilidad", "pt", "Não sobraram pontos de habilidade", "it", "Nessun punto abilità rimasto", "pl", "Brak punktów umiejętności", "ru", "Не осталось очков навыков", "tr", "Hiç beceri puanı kalmadı", "id", "Tidak ada poin keterampilan yang tersisa", "vi", "Không còn điểm kỹ năng", "th", "ไม่มีแต้มทักษะเหลืออยู่",
            "zh-cn", "没有剩余技能点", "zh-tw", "沒有剩餘技能點", "zh-hk", "沒有剩餘技能點");
        // T("zh-hant", "skill.maxed") maps the code to zh-tw and returns "技能滿級".
        Add(t, "skill.maxed",
            "en", "Skill maxed", "fr", "Competence au maximum", "de", "Geschicklichkeit maximiert", "es", "Habilidad maximizada", "pt", "Habilidade maximizada", "it", "Abilità al massimo", "pl", "Umiejętności maksymalne", "ru", "Навык максимизирован", "tr", "Maksimum beceri", "id", "Keterampilan maksimal", "vi", "Kỹ năng tối đa", "th", "ทักษะสูงสุด",
            "zh-cn", "技能满级", "zh-tw", "技能滿級", "zh-hk", "技能滿級");
        // T("en", "skill.reset", 12) gives "Skills reset - 12 player points available". Passing 1
        // yields "1 player points", since the pattern has no plural handling.
        Add(t, "skill.reset",
            "en", "Skills reset - {0} player points available", "fr", "Réinitialisation des compétences - {0} points de joueur disponibles", "de", "Fähigkeiten zurückgesetzt - {0} Spielerpunkte verfügbar", "es", "Restablecimiento de habilidades: {0} puntos de jugador disponibles", "pt", "Redefinição de habilidades - {0} pontos de jogador disponíveis", "it", "Reset abilità - {0} punti giocatore disponibili", "pl", "Reset umiejętności - dostępnych jest {0} punktów gracza", "ru", "Сброс навыков - доступно {0} очков игрока", "tr", "Beceriler sıfırlandı - {0} oyuncu puanı mevcut", "id", "Reset keterampilan - {0} poin pemain tersedia", "vi", "Đặt lại kỹ năng - có sẵn {0} điểm người chơi", "th", "รีเซ็ตทักษะ - มีแต้มผู้เล่น {0} แต้ม",
            "zh-cn", "技能重置 - {0} 可用玩家点数", "zh-tw", "技能重置 - {0} 可用玩家點數", "zh-hk", "技能重置 - {0} 可用玩家點數");
        // A plain message; lang "en" or any unmatched code returns "Not in a room.".
        Add(t, "pet.not_in_room",
            "en", "Not in a room.", "fr", "Pas dans une pièce.", "de", "Nicht in einem Raum.", "es", "No en una habitación.", "pt", "Não em um quarto.", "it", "Non in una stanza.", "pl", "Nie w pokoju.", "ru", "Не в комнате.", "tr", "Bir odada değil.", "id", "Tidak di dalam ruangan.", "vi", "Không có trong một căn phòng.", "th", "ไม่ได้อยู่ในห้อง",
            "zh-cn", "不在一个房间里。", "zh-tw", "不在一個房間裡。", "zh-hk", "不在一個房間裡。");
        // With lang "tr" the Turkish value "Geçersiz evcil hayvan." is returned; "tr-TR" falls
        // back to English.
        Add(t, "pet.invalid",
            "en", "Invalid pet.", "fr", "Animal invalide.", "de", "Ungültiges Haustier.", "es", "Mascota no válida.", "pt", "Animal de estimação inválido.", "it", "Animale domestico non valido.", "pl", "Nieprawidłowe zwierzę.", "ru", "Недопустимый питомец.", "tr", "Geçersiz evcil hayvan.", "id", "Hewan peliharaan tidak valid.", "vi", "Thú cưng không hợp lệ.", "th", "สัตว์เลี้ยงไม่ถูกต้อง",
            "zh-cn", "无效宠物。", "zh-tw", "無效寵物。", "zh-hk", "無效寵物。");
        // No format item. Arguments passed with this key are ignored, and the stored text for the
        // resolved column is returned.
        Add(t, "pet.room_missing",
            "en", "Room missing.", "fr", "Chambre manquante.", "de", "Zimmer fehlt.", "es", "Falta habitación.", "pt", "Quarto faltando.", "it", "Manca la stanza.", "pl", "Brakuje pokoju.", "ru", "Комната отсутствует.", "tr", "Oda eksik.", "id", "Kamar hilang.", "vi", "Phòng thiếu.", "th", "ห้องหายไป.",
            "zh-cn", "房间不见了。", "zh-tw", "房間不見了。", "zh-hk", "房間不見了。");
        // Independent from market.not_found and guild.player_not_found; each key's inner
        // dictionary is built separately by its own Add call.
        Add(t, "pet.not_found",
            "en", "Pet not found.", "fr", "Animal non trouvé.", "de", "Haustier nicht gefunden.", "es", "Mascota no encontrada.", "pt", "Animal de estimação não encontrado.", "it", "Animale domestico non trovato.", "pl", "Nie znaleziono zwierzaka.", "ru", "Питомец не найден.", "tr", "Evcil hayvan bulunamadı.", "id", "Hewan peliharaan tidak ditemukan.", "vi", "Không tìm thấy thú cưng.", "th", "ไม่พบสัตว์เลี้ยง",
            "zh-cn", "未找到宠物。", "zh-tw", "未找到寵物。", "zh-hk", "未找到寵物。");
        // T("fr", "pet.not_friendly") returns "Le pet n'est pas assez amical." exactly as stored;
        // the apostrophe is an ordinary character here.
        Add(t, "pet.not_friendly",
            "en", "Pet is not friendly enough.", "fr", "Le pet n'est pas assez amical.", "de", "Haustier ist nicht freundlich genug.", "es", "La mascota no es lo suficientemente amigable.", "pt", "Animal de estimação não é amigável o suficiente.", "it", "L'animale domestico non è abbastanza amichevole.", "pl", "Zwierzę nie jest wystarczająco przyjazne.", "ru", "Питомец недостаточно дружелюбный.", "tr", "Evcil hayvan yeterince dost canlısı değil.", "id", "Hewan peliharaan tidak cukup ramah.", "vi", "Thú cưng không đủ thân thiện.", "th", "สัตว์เลี้ยงไม่เป็นมิตรเพียงพอ",
            "zh-cn", "宠物不够友好。", "zh-tw", "寵物不夠友善。", "zh-hk", "寵物不夠友善。");
        // Covers the case where neither space has room; pet.storage_full and pet.no_team_slot are
        // the separate one-sided entries.
        Add(t, "pet.team_storage_full",
            "en", "Team and storage are full.", "fr", "L'equipe et le stockage sont pleins.", "de", "Team und Lager sind voll.", "es", "El equipo y el almacén están llenos.", "pt", "A equipe e o armazenamento estão lotados.", "it", "Il team e lo spazio di archiviazione sono pieni.", "pl", "Zespół i magazyn są pełne.", "ru", "Команда и хранилище заполнены.", "tr", "Ekip ve depolar dolu.", "id", "Tim dan penyimpanan penuh.", "vi", "Nhóm và kho lưu trữ đã đầy.", "th", "ทีมงานและพื้นที่เก็บข้อมูลเต็มแล้ว",
            "zh-cn", "团队和存储已满。", "zh-tw", "團隊和儲存已滿。", "zh-hk", "團隊和儲存已滿。");
        // lang "ES" lowercases to "es" and returns "Selecciona mascotas para intercambiar.".
        Add(t, "pet.select_swap",
            "en", "Select pets to swap.", "fr", "Sélectionnez les animaux à échanger.", "de", "Wählen Sie Haustiere zum Tauschen aus.", "es", "Selecciona mascotas para intercambiar.", "pt", "Selecione animais de estimação para trocar.", "it", "Seleziona gli animali da scambiare.", "pl", "Wybierz zwierzaki do zamiany.", "ru", "Выберите домашних животных для обмена.", "tr", "Değiştirilecek evcil hayvanları seçin.", "id", "Pilih hewan peliharaan untuk ditukar.", "vi", "Chọn vật nuôi để trao đổi.", "th", "เลือกสัตว์เลี้ยงที่จะแลกเปลี่ยน",
            "zh-cn", "选择要交换的宠物。", "zh-tw", "選擇要交換的寵物。", "zh-hk", "選擇要交換的寵物。");
        // Pairs with pet.second_storage, the first and second conditions of a swap. Each is looked
        // up separately by its own key.
        Add(t, "pet.first_team",
            "en", "First pet must be on your team.", "fr", "Le premier animal de compagnie doit faire partie de votre équipe.", "de", "Das erste Haustier muss in Ihrem Team sein.", "es", "La primera mascota debe estar en tu equipo.", "pt", "O primeiro animal de estimação deve estar no seu time.", "it", "Il primo animale domestico deve essere nella tua squadra.", "pl", "Pierwszy zwierzak musi znajdować się w Twojej drużynie.", "ru", "Первый питомец должен быть в вашей команде.", "tr", "İlk evcil hayvanınız takımınızda olmalıdır.", "id", "Pet pertama harus ada di tim Anda.", "vi", "Thú cưng đầu tiên phải ở trong đội của bạn.", "th", "สัตว์เลี้ยงตัวแรกจะต้องอยู่ในทีมของคุณ",
            "zh-cn", "第一个宠物必须在您的团队中。", "zh-tw", "第一個寵物必須在您的團隊中。", "zh-hk", "第一個寵物必須在您的團隊中。");
        // The second half of the swap pair. With lang "pt-PT" it maps to "pt" and returns "O
        // segundo animal de estimação deve estar armazenado.".
        Add(t, "pet.second_storage",
            "en", "Second pet must be in storage.", "fr", "Le deuxième animal doit être entreposé.", "de", "Das zweite Haustier muss im Lager sein.", "es", "La segunda mascota debe estar almacenada.", "pt", "O segundo animal de estimação deve estar armazenado.", "it", "Il secondo animale domestico deve essere depositato.", "pl", "Drugie zwierzę musi znajdować się w magazynie.", "ru", "Второе домашнее животное должно находиться на хранении.", "tr", "İkinci evcil hayvan depoda olmalıdır.", "id", "Hewan peliharaan kedua harus ada di gudang.", "vi", "Thú cưng thứ hai phải được cất giữ.", "th", "สัตว์เลี้ยงตัวที่สองจะต้องอยู่ในที่เก็บของ",
            "zh-cn", "第二只宠物必须存放起来。", "zh-tw", "第二隻寵物必須存放起來。", "zh-hk", "第二隻寵物必須存放起來。");
        // Distinct from pet.team_storage_full. The ordinal key match treats "pet.storage_full" and
        // "pet.team_storage_full" as unrelated strings.
        Add(t, "pet.storage_full",
            "en", "Storage is full.", "fr", "Stockage plein.", "de", "Der Speicher ist voll.", "es", "El almacenamiento está lleno.", "pt", "O armazenamento está cheio.", "it", "Lo spazio di archiviazione è pieno.", "pl", "Pamięć jest pełna.", "ru", "Хранилище заполнено.", "tr", "Depolama alanı dolu.", "id", "Penyimpanan penuh.", "vi", "Bộ nhớ đã đầy.", "th", "พื้นที่เก็บข้อมูลเต็ม",
            "zh-cn", "存储空间已满。", "zh-tw", "儲存空間已滿。", "zh-hk", "儲存空間已滿。");
        // With lang "vi" the result is "Không có vị trí đội miễn phí."; any unmatched code gives
        // "No free team slot.".
        Add(t, "pet.no_team_slot",
            "en", "No free team slot.", "fr", "Pas de place d'equipe libre.", "de", "Kein freier Teamplatz.", "es", "No hay espacio libre para el equipo.", "pt", "Nenhuma vaga de equipe gratuita.", "it", "Nessuno spazio di squadra libero.", "pl", "Brak wolnego miejsca w drużynie.", "ru", "Нет свободного командного слота.", "tr", "Ücretsiz takım yuvası yok.", "id", "Tidak ada slot tim gratis.", "vi", "Không có vị trí đội miễn phí.", "th", "ไม่มีช่องทีมฟรี",
            "zh-cn", "没有免费的团队位置。", "zh-tw", "沒有免費的團隊位置。", "zh-hk", "沒有免費的團隊位置。");
        // No placeholder, so no restock time can be inserted. T returns "No stock, try again
        // later" for English or an unmatched code.
        Add(t, "seed.no_stock",
            "en", "No stock, try again later", "fr", "Plus de stock, reessaie plus tard", "de", "Kein Lagerbestand, versuchen Sie es später noch einmal", "es", "No hay stock, inténtalo de nuevo más tarde", "pt", "Sem estoque, tente novamente mais tarde", "it", "Nessuna disponibilità, riprova più tardi", "pl", "Brak zapasów. Spróbuj ponownie później", "ru", "Нет в наличии, попробуйте позже", "tr", "Stok yok, daha sonra tekrar deneyin", "id", "Tidak ada stok, coba lagi nanti", "vi", "Không còn hàng, hãy thử lại sau", "th", "ไม่มีสต็อก โปรดลองอีกครั้งในภายหลัง",
            "zh-cn", "没有库存，稍后再试", "zh-tw", "沒有庫存，稍後再試", "zh-hk", "沒有庫存，稍後再試");
        // The short title meant to pair with push.sold_body. Each is resolved by its own T call
        // with the same language code.
        Add(t, "push.sold_title",
            "en", "Sold!", "fr", "Vendu!", "de", "Verkauft!", "es", "¡Vendido!", "pt", "Vendido!", "it", "Venduto!", "pl", "Sprzedany!", "ru", "Продал!", "tr", "Satılmış!", "id", "Terjual!", "vi", "Đã bán!", "th", "ขายแล้ว!",
            "zh-cn", "卖！", "zh-tw", "賣！", "zh-hk", "賣！");
        // Two items: T("en", "push.sold_body", "Wheat", 250) gives "Wheat sold - collect +250g".
        // The "+" and "g" are literal text around {1}.
        Add(t, "push.sold_body",
            "en", "{0} sold - collect +{1}g", "fr", "{0} vendu - recupere +{1}g", "de", "{0} verkauft - sammle +{1}g", "es", "{0} vendido - recoger +{1}g", "pt", "{0} vendido - coletado +{1}g", "it", "{0} venduto - raccogli +{1}g", "pl", "{0} sprzedane - odbierz +{1}g", "ru", "{0} продано - соберите +{1}г", "tr", "{0} satıldı - +{1}g topla", "id", "{0} terjual - kumpulkan +{1}g", "vi", "{0} đã bán - thu +{1}g", "th", "{0} ขายแล้ว - เก็บ +{1}g",
            "zh-cn", "{0} 已售出 - 收集 +{1}g", "zh-tw", "{0} 已售出 - 收集 +{1}g", "zh-hk", "{0} 已售出 - 收集 +{1}g");
        // T("it", "quest.invalid") returns "Ricerca non valida." because the it column exists.
        Add(t, "quest.invalid",
            "en", "Invalid quest.", "fr", "Quête invalide.", "de", "Ungültige Quest.", "es", "Búsqueda no válida.", "pt", "Missão inválida.", "it", "Ricerca non valida.", "pl", "Nieprawidłowe zadanie.", "ru", "Неверный квест.", "tr", "Geçersiz görev.", "id", "Pencarian tidak valid.", "vi", "Nhiệm vụ không hợp lệ.", "th", "ภารกิจไม่ถูกต้อง",
            "zh-cn", "无效的任务。", "zh-tw", "無效的任務。", "zh-hk", "無效的任務。");
        // A full sentence with no arguments. lang "zh-TW" lowercases to zh-tw and returns
        // "客人必須建立帳戶才能接受任務。".
        Add(t, "quest.guest",
            "en", "Guests must create an account to accept quests.", "fr", "Les invites doivent creer un compte pour accepter des quetes.", "de", "Gäste müssen ein Konto erstellen, um Quests anzunehmen.", "es", "Los invitados deben crear una cuenta para aceptar misiones.", "pt", "Os convidados devem criar uma conta para aceitar missões.", "it", "Gli ospiti devono creare un account per accettare le missioni.", "pl", "Goście muszą utworzyć konto, aby móc przyjmować zadania.", "ru", "Гости должны создать учетную запись, чтобы принимать квесты.", "tr", "Misafirlerin görevleri kabul edebilmeleri için bir hesap oluşturmaları gerekmektedir.", "id", "Tamu harus membuat akun untuk menerima misi.", "vi", "Khách phải tạo một tài khoản để chấp nhận nhiệm vụ.", "th", "แขกจะต้องสร้างบัญชีเพื่อรับภารกิจ",
            "zh-cn", "客人必须创建一个帐户才能接受任务。", "zh-tw", "客人必須建立帳戶才能接受任務。", "zh-hk", "客人必須建立帳戶才能接受任務。");
        // The level is not inserted here. The entry has no format item, so arguments for the
        // required level would be dropped.
        Add(t, "quest.level_low",
            "en", "Level too low.", "fr", "Niveau trop bas.", "de", "Pegel zu niedrig.", "es", "Nivel demasiado bajo.", "pt", "Nível muito baixo.", "it", "Livello troppo basso.", "pl", "Poziom zbyt niski.", "ru", "Уровень слишком низкий.", "tr", "Seviye çok düşük.", "id", "Tingkatnya terlalu rendah.", "vi", "Mức độ quá thấp.", "th", "ระดับต่ำเกินไป",
            "zh-cn", "级别太低。", "zh-tw", "級別太低。", "zh-hk", "級別太低。");
        // No format item; a lookup in "de" returns "Erforderliche Quest nicht abgeschlossen.".
        Add(t, "quest.required_not_finished",
            "en", "Required quest not finished.", "fr", "Quête obligatoire non terminée.", "de", "Erforderliche Quest nicht abgeschlossen.", "es", "Misión requerida no terminada.", "pt", "A missão necessária não foi concluída.", "it", "Missione richiesta non completata.", "pl", "Wymagane zadanie nie zostało ukończone.", "ru", "Требуемый квест не завершен.", "tr", "Gerekli görev tamamlanmadı.", "id", "Quest yang diperlukan belum selesai.", "vi", "Nhiệm vụ bắt buộc chưa hoàn thành.", "th", "ภารกิจที่จำเป็นยังไม่เสร็จสิ้น",
            "zh-cn", "所需任务未完成。", "zh-tw", "所需任務未完成。", "zh-hk", "所需任務未完成。");
        // Separate from quest.already_finished and quest.not_progress; each quest state has its
        // own key, passed to T exactly as spelled.
        Add(t, "quest.already_progress",
            "en", "Quest already in progress.", "fr", "Quête déjà en cours.", "de", "Quest bereits in Bearbeitung.", "es", "Misión ya en progreso.", "pt", "Missão já em andamento.", "it", "Missione già in corso.", "pl", "Quest już w toku.", "ru", "Квест уже в процессе.", "tr", "Görev zaten devam ediyor.", "id", "Pencarian sudah berlangsung.", "vi", "Nhiệm vụ đang được tiến hành.", "th", "ภารกิจอยู่ในระหว่างดำเนินการ",
            "zh-cn", "任务已经在进行中。", "zh-tw", "任務已經在進行中。", "zh-hk", "任務已經在進行中。");
        // The wait is given in words ("a few hours"), not as a number, so T needs no arguments for
        // this key.
        Add(t, "quest.daily_wait",
            "en", "Daily quest available again in a few hours.", "fr", "Quête quotidienne à nouveau disponible dans quelques heures.", "de", "In ein paar Stunden ist die tägliche Quest wieder verfügbar.", "es", "La misión diaria estará disponible nuevamente en unas horas.", "pt", "Missão diária disponível novamente em algumas horas.", "it", "Missione giornaliera nuovamente disponibile tra poche ore.", "pl", "Codzienna misja będzie ponownie dostępna za kilka godzin.", "ru", "Ежедневный квест снова доступен через несколько часов.", "tr", "Günlük görev birkaç saat içinde tekrar mevcut olacak.", "id", "Pencarian harian tersedia lagi dalam beberapa jam.", "vi", "Nhiệm vụ hàng ngày sẽ sẵn sàng trở lại sau vài giờ nữa.", "th", "ภารกิจรายวันจะพร้อมใช้งานอีกครั้งในอีกไม่กี่ชั่วโมง",
            "zh-cn", "每日任务将在几个小时后再次开放。", "zh-tw", "每日任務將在幾個小時後再次開放。", "zh-hk", "每日任務將在幾個小時後再次開放。");
        // With lang "ru" the result is "Квест уже завершен."; "ru-ru" falls back to "Quest already
        // finished.".
        Add(t, "quest.already_finished",
            "en", "Quest already finished.", "fr", "Quête déjà terminée.", "de", "Quest bereits beendet.", "es", "Misión ya terminada.", "pt", "A missão já terminou.", "it", "Missione già terminata.", "pl", "Quest już ukończony.", "ru", "Квест уже завершен.", "tr", "Görev zaten bitti.", "id", "Pencarian sudah selesai.", "vi", "Nhiệm vụ đã kết thúc.", "th", "ภารกิจเสร็จสิ้นแล้ว",
            "zh-cn", "任务已经完成了。", "zh-tw", "任務已經完成了。", "zh-hk", "任務已經完成了。");
        // T("en", "quest.max_active", 3) yields "Maximum 3 active quests."; with no arguments the
        // text keeps "{0}".
        Add(t, "quest.max_active",
            "en", "Maximum {0} active quests.", "fr", "Maximum {0} quetes actives.", "de", "Maximal {0} aktive Quests.", "es", "Máximo {0} misiones activas.", "pt", "Máximo de {0} missões ativas.", "it", "Numero massimo di {0} missioni attive.", "pl", "Maksymalnie {0} aktywnych zadań.", "ru", "Максимум {0} активных квестов.", "tr", "Maksimum {0} aktif görev.", "id", "Maksimal {0} misi aktif.", "vi", "Tối đa {0} nhiệm vụ hoạt động.", "th", "ภารกิจที่ใช้งานอยู่สูงสุด {0}",
            "zh-cn", "最多 {0} 个活动任务。", "zh-tw", "最多 {0} 個活動任務。", "zh-hk", "最多 {0} 個活動任務。");
        // A fixed instruction with no arguments; with lang "id" it returns "Selesaikan misi
        // tutorial saat ini terlebih dahulu.".
        Add(t, "quest.tutorial_first",
            "en", "Complete the current tutorial quest first.", "fr", "Termine d'abord la quete tutoriel en cours.", "de", "Schließe zuerst die aktuelle Tutorial-Quest ab.", "es", "Primero completa la misión del tutorial actual.", "pt", "Complete a missão do tutorial atual primeiro.", "it", "Completa prima la missione tutorial corrente.", "pl", "Najpierw ukończ bieżące zadanie samouczka.", "ru", "Сначала завершите текущий обучающий квест.", "tr", "Önce mevcut eğitim görevini tamamlayın.", "id", "Selesaikan misi tutorial saat ini terlebih dahulu.", "vi", "Hoàn thành nhiệm vụ hướng dẫn hiện tại trước tiên.", "th", "ทำภารกิจการฝึกสอนปัจจุบันให้สำเร็จก่อน",
            "zh-cn", "首先完成当前的教程任务。", "zh-tw", "首先完成目前的教程任務。", "zh-hk", "首先完成目前的教程任務。");
        // The de and ru values use the C# escape \" to hold a literal double quote inside the
        // string; the returned text contains the quote character itself.
        Add(t, "quest.first_strike_first",
            "en", "Finish the First Strike quest first.", "fr", "Termine d'abord la quete First Strike.", "de", "Schließe zuerst die Quest „Erster Schlag\" ab.", "es", "Primero termina la misión First Strike.", "pt", "Termine a missão First Strike primeiro.", "it", "Completa prima la missione First Strike.", "pl", "Najpierw ukończ zadanie Pierwsze Uderzenie.", "ru", "Сначала завершите квест \"Первый удар\".", "tr", "Önce İlk Saldırı görevini bitirin.", "id", "Selesaikan misi First Strike terlebih dahulu.", "vi", "Hãy hoàn thành nhiệm vụ First Strike trước.", "th", "สำเร็จภารกิจ First Strike ก่อน",
            "zh-cn", "首先完成第一次打击任务。", "zh-tw", "首先完成第一次打擊任務。", "zh-hk", "首先完成第一次打擊任務。");
        // A plain entry; any code NormalizeLang leaves without a column, such as "ko", returns
        // "Unknown quest.".
        Add(t, "quest.unknown",
            "en", "Unknown quest.", "fr", "Quête inconnue.", "de", "Unbekannte Quest.", "es", "Búsqueda desconocida.", "pt", "Missão desconhecida.", "it", "Ricerca sconosciuta.", "pl", "Nieznane zadanie.", "ru", "Неизвестный квест.", "tr", "Bilinmeyen görev.", "id", "Pencarian tidak diketahui.", "vi", "Nhiệm vụ không xác định.", "th", "ภารกิจที่ไม่รู้จัก",
            "zh-cn", "未知的任务。", "zh-tw", "未知的任務。", "zh-hk", "未知的任務。");
        // No format item. T("tr", "quest.not_progress") returns "Görev devam etmiyor." unchanged.
        Add(t, "quest.not_progress",
            "en", "Quest not in progress.", "fr", "Quête non en cours.", "de", "Quest läuft nicht.", "es", "Misión no en progreso.", "pt", "A missão não está em andamento.", "it", "Missione non in corso.", "pl", "Zadanie nie jest w toku.", "ru", "Квест не выполняется.", "tr", "Görev devam etmiyor.", "id", "Pencarian tidak berlangsung.", "vi", "Nhiệm vụ không được tiến hành.", "th", "ภารกิจไม่อยู่ระหว่างดำเนินการ",
            "zh-cn", "任务未进行中。", "zh-tw", "任務未進行中。", "zh-hk", "任務未進行中。");
        // With lang "pl" the result is "Obecnym celem nie jest rozmowa."; arguments would be
        // ignored.
        Add(t, "quest.not_talk",
            "en", "Current objective is not talk.", "fr", "L'objectif actuel n'est pas de parler.", "de", "Das aktuelle Ziel besteht nicht darin, zu reden.", "es", "El objetivo actual no es hablar.", "pt", "O objetivo atual não é falar.", "it", "L'obiettivo attuale non è parlare.", "pl", "Obecnym celem nie jest rozmowa.", "ru", "Текущая цель - не разговоры.", "tr", "Şu anki hedef konuşmak değil.", "id", "Tujuan saat ini bukanlah pembicaraan.", "vi", "Mục tiêu hiện tại không phải là nói chuyện.", "th", "วัตถุประสงค์ปัจจุบันไม่ได้พูดคุย",
            "zh-cn", "当前的目标不是空谈。", "zh-tw", "目前的目標不是空談。", "zh-hk", "目前的目標不是空談。");
        Add(t, "quest.wrong_npc",
            "en", "Wrong NPC.", "fr", "Mauvais PNJ.", "de", "Falscher NPC.", "es", "PNJ equivocado.", "pt", "NPC errado.", "it", "NPC sbagliato.", "pl", "Zły NPC.", "ru", "Неправильный NPC.", "tr", "Yanlış NPC.", "id", "NPC yang salah.", "vi", "NPC sai.", "th", "NPC ผิด",
            "zh-cn", "错误的NPC。", "zh-tw", "錯誤的NPC\u200B\u200B。", "zh-hk", "錯誤的NPC\u200B\u200B。");
        // No format item; a lookup in "fr" returns "Objectifs incomplets.".
        Add(t, "quest.objectives_incomplete",
            "en", "Objectives not complete.", "fr", "Objectifs incomplets.", "de", "Ziele nicht abgeschlossen.", "es", "Objetivos no completos.", "pt", "Objetivos não concluídos.", "it", "Obiettivi non completi.", "pl", "Cele nie zostały ukończone.", "ru", "Цели не выполнены.", "tr", "Hedefler tamamlanmadı.", "id", "Tujuan tidak lengkap.", "vi", "Mục tiêu chưa hoàn thành.", "th", "วัตถุประสงค์ไม่ครบถ้วน",
            "zh-cn", "目标未完成。", "zh-tw", "目標未完成。", "zh-hk", "目標未完成。");
        // The item id is not inserted into the text. A caller's bad id passed as an argument is
        // ignored, because the pattern has no {0}.
        Add(t, "quest.bad_item",
            "en", "Bad item id.", "fr", "Mauvais identifiant d'article.", "de", "Ungültige Artikel-ID.", "es", "Identificación de artículo incorrecta.", "pt", "ID de item incorreto.", "it", "ID articolo errato.", "pl", "Zły identyfikator przedmiotu.", "ru", "Неверный идентификатор предмета.", "tr", "Bozuk öğe kimliği.", "id", "ID item buruk.", "vi", "Id mặt hàng sai.", "th", "รหัสรายการไม่ถูกต้อง",
            "zh-cn", "错误的项目 ID。", "zh-tw", "錯誤的項目 ID。", "zh-hk", "錯誤的項目 ID。");
        // Separate from craft.missing_ingredients; each key resolves only its own inner
        // dictionary.
        Add(t, "quest.missing_items",
            "en", "Missing items.", "fr", "Éléments manquants.", "de", "Fehlende Artikel.", "es", "Artículos faltantes.", "pt", "Itens faltantes.", "it", "Articoli mancanti.", "pl", "Brakujące elementy.", "ru", "Пропавшие предметы.", "tr", "Eksik öğeler.", "id", "Item yang hilang.", "vi", "Thiếu đồ.", "th", "รายการที่ขาดหายไป",
            "zh-cn", "缺少物品。", "zh-tw", "缺少物品。", "zh-hk", "缺少物品。");
        // Same texts as guild.not_logged below, but kept as its own key, so T can be called with
        // either id and each can be edited alone.
        Add(t, "quest.not_logged",
            "en", "Not logged in.", "fr", "Non connecté.", "de", "Nicht angemeldet.", "es", "No iniciado sesión.", "pt", "Não logado.", "it", "Non effettuato l'accesso.", "pl", "Nie zalogowany.", "ru", "Не авторизован.", "tr", "Giriş yapılmadı.", "id", "Tidak masuk.", "vi", "Chưa đăng nhập.", "th", "ไม่ได้เข้าสู่ระบบ",
            "zh-cn", "未登录。", "zh-tw", "未登入。", "zh-hk", "未登入。");
        // T("es", "quest.admin_only") returns "Sólo administrador."; an unmatched code gives
        // "Admin only.".
        Add(t, "quest.admin_only",
            "en", "Admin only.", "fr", "Administrateur uniquement.", "de", "Nur Administrator.", "es", "Sólo administrador.", "pt", "Apenas administrador.", "it", "Solo amministratore.", "pl", "Tylko administrator.", "ru", "Только администратор.", "tr", "Yalnızca yönetici.", "id", "Hanya admin.", "vi", "Chỉ quản trị viên.", "th", "ผู้ดูแลระบบเท่านั้น",
            "zh-cn", "仅限管理员。", "zh-tw", "限管理員。", "zh-hk", "限管理員。");

        // A longer hint with no format item. Item names are written into each text rather than
        // passed as arguments, so T for this key takes none.
        Add(t, "quest.keep_wooden_padlock",
            "en", "Quest: keep your Wooden Padlock - you need it to craft the Iron Padlock.", "fr", "Quete: garde ton cadenas en bois - il sert a craft le cadenas de fer.", "de", "Quest: Behalte dein hölzernes Vorhängeschloss - du brauchst es, um das eiserne Vorhängeschloss herzustellen.", "es", "Misión: conserva tu candado de madera; lo necesitas para crear el candado de hierro.", "pt", "Missão: guarde seu cadeado de madeira - você precisa dele para fabricar o cadeado de ferro.", "it", "Missione: conserva il tuo lucchetto di legno: ti serve per creare il lucchetto di ferro.", "pl", "Zadanie: zatrzymaj swoją drewnianą kłódkę - potrzebujesz jej do stworzenia Żelaznej kłódki.", "ru", "Задание: сохраните свой деревянный замок - он понадобится для изготовления железного замка.", "tr", "Görev: Tahta Asma Kilidini sakla; Demir Asma Kilidi yapmak için ona ihtiyacın var.", "id", "Quest: simpan Gembok Kayu Anda - Anda memerlukannya untuk membuat Gembok Besi.", "vi", "Nhiệm vụ: giữ Ổ khóa gỗ của bạn - bạn cần nó để chế tạo Ổ khóa sắt.", "th", "ภารกิจ: เก็บกุญแจไม้ของคุณไว้ - คุณต้องใช้มันเพื่อสร้างกุญแจเหล็ก",
            "zh-cn", "任务：保留你的木挂锁--你需要它来制作铁挂锁。", "zh-tw", "任務：保留你的木掛鎖－你需要它來製作鐵掛鎖。", "zh-hk", "任務：保留你的木掛鎖－你需要它來製作鐵掛鎖。");
        // With lang "de" the result is "Aufgabe: Diese Pflanze zuerst düngen - noch nicht
        // ernten."; arguments are ignored.
        Add(t, "quest.fertilize_first",
            "en", "Quest: fertilize this plant first - do not harvest yet.", "fr", "Quete: fertilise d'abord cette plante - ne recolte pas encore.", "de", "Aufgabe: Diese Pflanze zuerst düngen - noch nicht ernten.", "es", "Misión: primero fertiliza esta planta, no coseche todavía.", "pt", "Missão: fertilize esta planta primeiro - não colha ainda.", "it", "Missione: concima prima questa pianta: non raccogliere ancora.", "pl", "Zadanie: najpierw nawoż tę roślinę - jeszcze nie zbieraj.", "ru", "Задание: сначала удобрите это растение - пока не собирайте урожай.", "tr", "Görev: Önce bu bitkiyi gübreleyin - henüz hasat etmeyin.", "id", "Quest: pupuk tanaman ini dulu - jangan panen dulu.", "vi", "Nhiệm vụ: bón phân cho cây này trước - chưa thu hoạch.", "th", "ภารกิจ: ใส่ปุ๋ยต้นไม้นี้ก่อน - อย่าเพิ่งเก็บเกี่ยว",
            "zh-cn", "任务：先给这株植物施肥--先不要收获。", "zh-tw", "任務：先給這株植物施肥－先不要收穫。", "zh-hk", "任務：先給這株植物施肥－先不要收穫。");
        // One item for the crop name. T("en", "quest.fertilize_crop", "carrot") gives "Quest:
        // fertilize your carrot - do not waste fertilizer on another plant.".
        Add(t, "quest.fertilize_crop",
            "en", "Quest: fertilize your {0} - do not waste fertilizer on another plant.", "fr", "Quete: fertilise ton/ta {0} - ne gaspille pas sur une autre plante.", "de", "Quest: Düngen Sie Ihre {0} - verschwenden Sie keinen Dünger für eine andere Pflanze.", "es", "Misión: fertiliza tu {0} - no desperdicies fertilizante en otra planta.", "pt", "Missão: fertilize seu {0} - não desperdice fertilizante em outra planta.", "it", "Missione: fertilizza la tua {0} - non sprecare fertilizzante su un'altra pianta.", "pl", "Zadanie: nawozij {0} - nie marnuj nawozu na inną roślinę.", "ru", "Квест: удобрите свой {0} - не тратьте удобрения на другое растение.", "tr", "Görev: {0} bitkinizi gübreleyin - gübreyi başka bir bitkiye israf etmeyin.", "id", "Tugas: pupuk {0} Anda - jangan sia-siakan pupuk untuk tanaman lain.", "vi", "Nhiệm vụ: bón phân {0} của bạn - không lãng phí phân bón cho cây khác.", "th", "ภารกิจ: ใส่ปุ๋ย {0} ของคุณ - อย่าทิ้งปุ๋ยไปใช้กับพืชอื่น",
            "zh-cn", "任务：给你的{0}施肥--不要把肥料浪费在其他植物上。", "zh-tw", "任務：給你的{0}施肥－不要把肥料浪費在其他植物上。", "zh-hk", "任務：給你的{0}施肥－不要把肥料浪費在其他植物上。");
        // Same shape as quest.fertilize_crop. T("en", "quest.lock_crop", "wheat") gives "Quest:
        // lock your wheat - do not waste the padlock on another plant."; without arguments, "{0}"
        // stays visible.
        Add(t, "quest.lock_crop",
            "en", "Quest: lock your {0} - do not waste the padlock on another plant.", "fr", "Quete: verrouille ton/ta {0} - ne gaspille pas le cadenas.", "de", "Aufgabe: Sperren Sie Ihr {0} - verschwenden Sie das Vorhängeschloss nicht an einer anderen Anlage.", "es", "Misión: cierra tu {0}; no desperdicies el candado en otra planta.", "pt", "Missão: tranque seu {0} - não desperdice o cadeado em outra planta.", "it", "Missione: chiudi il tuo {0} - non sprecare il lucchetto su un'altra pianta.", "pl", "Zadanie: zablokuj {0} - nie marnuj kłódki na inną roślinę.", "ru", "Квест: заблокируйте свой {0} - не тратьте замок на другое растение.", "tr", "Görev: {0}'ınızı kilitleyin - asma kilidi başka bir tesise harcamayın.", "id", "Tugas: kunci {0} Anda - jangan sia-siakan gembok di tanaman lain.", "vi", "Nhiệm vụ: khóa {0} của bạn - đừng lãng phí ổ khóa vào cây khác.", "th", "ภารกิจ: ล็อค {0} ของคุณ - อย่าทิ้งกุญแจไปไว้ที่โรงงานอื่น",
            "zh-cn", "任务：锁定你的{0} - 不要将挂锁浪费在其他植物上。", "zh-tw", "任務：鎖定你的{0} - 不要將掛鎖浪費在其他植物上。", "zh-hk", "任務：鎖定你的{0} - 不要將掛鎖浪費在其他植物上。");
        // The de and ru values contain escaped double quotes, \", so the returned text holds
        // literal quote marks around the quest name.
        Add(t, "quest.reset_progress",
            "en", "Quest progress reset. First Steps is active - move left, right, then jump!", "fr", "Quetes reset. First Steps actif - gauche, droite, puis saute!", "de", "Questfortschritt zurückgesetzt. „Erste Schritte\" ist aktiv - nach links, rechts bewegen und dann springen!", "es", "Restablecimiento del progreso de la misión. Primeros pasos está activo: muévete hacia la izquierda, hacia la derecha y luego salta.", "pt", "Redefinição do progresso da missão. O First Steps está ativo - mova para a esquerda, para a direita e depois pule!", "it", "Reset dei progressi della missione. Primi passi è attivo: muoviti a sinistra, a destra, quindi salta!", "pl", "Reset postępu zadania. Pierwsze kroki są aktywne - poruszaj się w lewo, w prawo, a następnie skacz!", "ru", "Сброс прогресса квеста. Активен \"Первые шаги\" - двигайтесь влево, вправо, затем прыгайте!", "tr", "Görev ilerlemesi sıfırlandı. İlk Adımlar aktif; sola, sağa hareket edin ve ardından atlayın!", "id", "Kemajuan misi diatur ulang. Langkah Pertama aktif - gerakkan ke kiri, kanan, lalu lompat!", "vi", "Đặt lại tiến trình nhiệm vụ. Bước đầu tiên đang hoạt động - di chuyển sang trái, phải, sau đó nhảy!", "th", "รีเซ็ตความคืบหน้าของภารกิจ ใช้งานขั้นตอนแรกแล้ว - เลื่อนไปทางซ้าย ขวา แล้วกระโดด!",
            "zh-cn", "任务进度重置。第一步已激活 - 向左、向右移动，然后跳跃！", "zh-tw", "任務進度重置。第一步已啟動 - 向左、向右移動，然後跳躍！", "zh-hk", "任務進度重置。第一步已啟動 - 向左、向右移動，然後跳躍！");
        // Same texts as quest.not_logged; the two keys are independent, so a change here does not
        // reach the quest entry.
        Add(t, "guild.not_logged",
            "en", "Not logged in.", "fr", "Non connecté.", "de", "Nicht angemeldet.", "es", "No iniciado sesión.", "pt", "Não logado.", "it", "Non effettuato l'accesso.", "pl", "Nie zalogowany.", "ru", "Не авторизован.", "tr", "Giriş yapılmadı.", "id", "Tidak masuk.", "vi", "Chưa đăng nhập.", "th", "ไม่ได้เข้าสู่ระบบ",
            "zh-cn", "未登录。", "zh-tw", "未登入。", "zh-hk", "未登入。");
        // lang "zh-Hans" maps to zh-cn and returns "客人必须创建一个帐户才能使用公会。".
        Add(t, "guild.guest",
            "en", "Guests must create an account to use guilds.", "fr", "Les invites doivent creer un compte pour les guildes.", "de", "Gäste müssen ein Konto erstellen, um Gilden nutzen zu können.", "es", "Los invitados deben crear una cuenta para utilizar los gremios.", "pt", "Os convidados devem criar uma conta para usar as guildas.", "it", "Gli ospiti devono creare un account per utilizzare le gilde.", "pl", "Goście muszą założyć konto, aby móc korzystać z gildii.", "ru", "Гости должны создать учетную запись, чтобы использовать гильдии.", "tr", "Loncaları kullanabilmek için misafirlerin bir hesap oluşturması gerekmektedir.", "id", "Tamu harus membuat akun untuk menggunakan guild.", "vi", "Khách phải tạo một tài khoản để sử dụng bang hội.", "th", "แขกจะต้องสร้างบัญชีเพื่อใช้กิลด์",
            "zh-cn", "客人必须创建一个帐户才能使用公会。", "zh-tw", "客人必須建立一個帳戶才能使用公會。", "zh-hk", "客人必須建立一個帳戶才能使用公會。");
        // No format item. T("vi", "guild.already_in") returns "Bạn đã ở trong một bang hội.".
        Add(t, "guild.already_in",
            "en", "You are already in a guild.", "fr", "Tu es deja dans une guilde.", "de", "Du bist bereits in einer Gilde.", "es", "Ya estás en un gremio.", "pt", "Você já está em uma guilda.", "it", "Fai già parte di una gilda.", "pl", "Jesteś już w gildii.", "ru", "Вы уже состоите в гильдии.", "tr", "Zaten bir loncadasınız.", "id", "Anda sudah berada di guild.", "vi", "Bạn đã ở trong một bang hội.", "th", "คุณอยู่ในกิลด์แล้ว",
            "zh-cn", "你已经在公会里了。", "zh-tw", "你已經在公會裡了。", "zh-hk", "你已經在公會裡了。");
        // Pairs with guild.name_taken; tag and name conflicts have separate keys, so each can be
        // reported on its own.
        Add(t, "guild.tag_taken",
            "en", "Guild tag already taken.", "fr", "Étiquette de guilde déjà prise.", "de", "Gildentag bereits vergeben.", "es", "La etiqueta del gremio ya está tomada.", "pt", "Etiqueta da guilda já usada.", "it", "Tag della gilda già preso.", "pl", "Tag gildii już zajęty.", "ru", "Тег гильдии уже занят.", "tr", "Lonca etiketi zaten alınmış.", "id", "Tag serikat sudah diambil.", "vi", "Thẻ bang hội đã được sử dụng.", "th", "แท็กกิลด์ถูกใช้ไปแล้ว",
            "zh-cn", "公会标签已被占用。", "zh-tw", "公會標籤已被佔用。", "zh-hk", "公會標籤已被佔用。");
        // With lang "it" the result is "Nome della gilda già preso."; "it-it" falls back to
        // English.
        Add(t, "guild.name_taken",
            "en", "Guild name already taken.", "fr", "Nom de guilde déjà pris.", "de", "Gildenname bereits vergeben.", "es", "El nombre del gremio ya está en uso.", "pt", "O nome da guilda já está em uso.", "it", "Nome della gilda già preso.", "pl", "Nazwa gildii jest już zajęta.", "ru", "Название гильдии уже занято.", "tr", "Lonca adı zaten alınmış.", "id", "Nama guild sudah dipakai.", "vi", "Tên bang hội đã được sử dụng.", "th", "ชื่อกิลด์ถูกใช้ไปแล้ว",
            "zh-cn", "公会名称已被占用。", "zh-tw", "公會名稱已被佔用。", "zh-hk", "公會名稱已被佔用。");
        Add(t, "guild.create_fail",
            "en", "Could not create guild (name/tag conflict?).", "fr", "Impossible de créer une guilde (conflit nom/tag\u00A0?).", "de", "Gilde konnte nicht erstellt werden (Name/Tag-Konflikt?).", "es", "No se pudo crear el gremio (¿conflicto de nombre/etiqueta?).", "pt", "Não foi possível criar guilda (conflito de nome/tag?).", "it", "Impossibile creare la gilda (conflitto nome/etichetta?).", "pl", "Nie można utworzyć gildii (konflikt nazwy/tagu?).", "ru", "Не удалось создать гильдию (конфликт имени/тега?).", "tr", "Lonca oluşturulamadı (isim/etiket çakışması?).", "id", "Tidak dapat membuat guild (konflik nama/tag?).", "vi", "Không thể tạo bang hội (xung đột tên/thẻ?).", "th", "ไม่สามารถสร้างกิลด์ได้ (ชื่อ/แท็กขัดแย้งกัน?)",
            "zh-cn", "无法创建公会（名称/标签冲突？）。", "zh-tw", "無法建立公會（名稱/標籤衝突？）。", "zh-hk", "無法建立公會（名稱/標籤衝突？）。");
        // A plain entry; with lang "th" it returns "จำเป็นต้องระบุชื่อผู้เล่น".
        Add(t, "guild.player_required",
            "en", "Player name required.", "fr", "Nom du joueur requis.", "de", "Spielername erforderlich.", "es", "Se requiere el nombre del jugador.", "pt", "Nome do jogador obrigatório.", "it", "Nome del giocatore richiesto.", "pl", "Wymagana nazwa gracza.", "ru", "Требуется имя игрока.", "tr", "Oyuncu adı gerekli.", "id", "Nama pemain diperlukan.", "vi", "Tên người chơi được yêu cầu.", "th", "จำเป็นต้องระบุชื่อผู้เล่น",
            "zh-cn", "需要玩家姓名。", "zh-tw", "需要玩家姓名。", "zh-hk", "需要玩家姓名。");
        // No placeholder for the name, so passing it as an argument does not change the output.
        Add(t, "guild.invite_self",
            "en", "Cannot invite yourself.", "fr", "Je ne peux pas vous inviter.", "de", "Ich kann mich nicht selbst einladen.", "es", "No puedes invitarte a ti mismo.", "pt", "Não é possível convidar a si mesmo.", "it", "Non puoi invitarti.", "pl", "Nie możesz siebie zaprosić.", "ru", "Не могу пригласить себя.", "tr", "Kendinizi davet edemezsiniz.", "id", "Tidak dapat mengundang diri sendiri.", "vi", "Không thể mời chính mình.", "th", "ไม่สามารถเชิญตัวเองได้",
            "zh-cn", "不能邀请自己。", "zh-tw", "不能邀請自己。", "zh-hk", "不能邀請自己。");
        // T("en", "guild.not_in") gives "You are not in a guild."; contrast guild.not_member,
        // which speaks of another player.
        Add(t, "guild.not_in",
            "en", "You are not in a guild.", "fr", "Vous n'êtes pas dans une guilde.", "de", "Du bist nicht in einer Gilde.", "es", "No estás en un gremio.", "pt", "Você não está em uma guilda.", "it", "Non fai parte di una gilda.", "pl", "Nie jesteś w gildii.", "ru", "Вы не состоите в гильдии.", "tr", "Bir loncada değilsiniz.", "id", "Anda tidak berada dalam guild.", "vi", "Bạn không ở trong một bang hội.", "th", "คุณไม่ได้อยู่ในกิลด์",
            "zh-cn", "你不在公会里。", "zh-tw", "你不在公會裡。", "zh-hk", "你不在公會裡。");
        // Separate from guild.no_kick_perm and guild.no_role_perm; each permission check has its
        // own key.
        Add(t, "guild.no_invite_perm",
            "en", "No permission to invite.", "fr", "Aucune autorisation d'inviter.", "de", "Keine Berechtigung zum Einladen.", "es", "No hay permiso para invitar.", "pt", "Sem permissão para convidar.", "it", "Nessun permesso per invitare.", "pl", "Brak pozwolenia na zaproszenie.", "ru", "Нет разрешения приглашать.", "tr", "Davet etme izni yok.", "id", "Tidak ada izin untuk mengundang.", "vi", "Không có quyền mời.", "th", "ไม่มีสิทธิ์เชิญ..",
            "zh-cn", "没有权限邀请。", "zh-tw", "沒有權限邀請。", "zh-hk", "沒有權限邀請。");
        // With lang "id" the result is "Persekutuan tidak ditemukan."; arguments are ignored.
        Add(t, "guild.not_found",
            "en", "Guild not found.", "fr", "Guilde introuvable.", "de", "Gilde nicht gefunden.", "es", "Gremio no encontrado.", "pt", "Guilda não encontrada.", "it", "Gilda non trovata.", "pl", "Nie znaleziono gildii.", "ru", "Гильдия не найдена.", "tr", "Lonca bulunamadı.", "id", "Persekutuan tidak ditemukan.", "vi", "Bang hội không được tìm thấy.", "th", "ไม่พบกิลด์",
            "zh-cn", "找不到公会。", "zh-tw", "找不到公會。", "zh-hk", "找不到公會。");
        // Carries the limit in {0}: T("en", "guild.full_n", 50) gives "Guild is full (50).";
        // guild.full below is the variant without a number.
        Add(t, "guild.full_n",
            "en", "Guild is full ({0}).", "fr", "La guilde est pleine ({0}).", "de", "Gilde ist voll ({0}).", "es", "El gremio está lleno ({0}).", "pt", "A guilda está cheia ({0}).", "it", "La gilda è piena ({0}).", "pl", "Gildia jest pełna ({0}).", "ru", "Гильдия заполнена ({0}).", "tr", "Lonca dolu ({0}).", "id", "Serikat penuh ({0}).", "vi", "Bang hội đã đầy ({0}).", "th", "กิลด์เต็มแล้ว ({0})",
            "zh-cn", "公会已满 ({0})。", "zh-tw", "公會已滿 ({0})。", "zh-hk", "公會已滿 ({0})。");
        // Has no format item. Passing a count here drops it, which is the difference from
        // guild.full_n.
        Add(t, "guild.full",
            "en", "Guild is full.", "fr", "La guilde est pleine.", "de", "Die Gilde ist voll.", "es", "El gremio está lleno.", "pt", "A guilda está cheia.", "it", "La gilda è piena.", "pl", "Gildia jest pełna.", "ru", "Гильдия заполнена.", "tr", "Lonca dolu.", "id", "Persekutuan sudah penuh.", "vi", "Bang hội đã đầy.", "th", "กิลด์เต็มแล้ว",
            "zh-cn", "公会已满。", "zh-tw", "公會已滿。", "zh-hk", "公會已滿。");
        // lang "zh-tw" returns "未找到播放器。", taken from its own column.
        Add(t, "guild.player_not_found",
            "en", "Player not found.", "fr", "Joueur introuvable.", "de", "Spieler nicht gefunden.", "es", "Jugador no encontrado.", "pt", "Jogador não encontrado.", "it", "Giocatore non trovato.", "pl", "Nie znaleziono gracza.", "ru", "Игрок не найден.", "tr", "Oyuncu bulunamadı.", "id", "Pemain tidak ditemukan.", "vi", "Không tìm thấy người chơi.", "th", "ไม่พบผู้เล่น",
            "zh-cn", "未找到播放器。", "zh-tw", "未找到播放器。", "zh-hk", "未找到播放器。");
        // Refers to another player, unlike guild.already_in; the two keys are resolved
        // independently.
        Add(t, "guild.player_already",
            "en", "Player is already in a guild.", "fr", "Le joueur est déjà dans une guilde.", "de", "Der Spieler ist bereits in einer Gilde.", "es", "El jugador ya está en un gremio.", "pt", "O jogador já está em uma guilda.", "it", "Il giocatore fa già parte di una gilda.", "pl", "Gracz jest już w gildii.", "ru", "Игрок уже состоит в гильдии.", "tr", "Oyuncu zaten bir loncada.", "id", "Pemain sudah berada dalam guild.", "vi", "Người chơi đã ở trong bang hội.", "th", "ผู้เล่นอยู่ในกิลด์แล้ว",
            "zh-cn", "玩家已经加入公会。", "zh-tw", "玩家已經加入公會。", "zh-hk", "玩家已經加入公會。");
        // No format item. With lang "pl" the result is "Nie udało się wysłać zaproszenia.".
        Add(t, "guild.invite_fail",
            "en", "Could not send invite.", "fr", "Impossible d'envoyer l'invitation.", "de", "Einladung konnte nicht gesendet werden.", "es", "No se pudo enviar la invitación.", "pt", "Não foi possível enviar o convite.", "it", "Impossibile inviare l'invito.", "pl", "Nie udało się wysłać zaproszenia.", "ru", "Не удалось отправить приглашение.", "tr", "Davet gönderilemedi.", "id", "Tidak dapat mengirim undangan.", "vi", "Không thể gửi lời mời.", "th", "ไม่สามารถส่งคำเชิญได้",
            "zh-cn", "无法发送邀请。", "zh-tw", "無法發送邀請。", "zh-hk", "無法發送邀請。");
        // Separate from guild.invite_expired, so the two outcomes keep their own wording.
        Add(t, "guild.invite_invalid",
            "en", "Invalid invite.", "fr", "Invitation invalide.", "de", "Ungültige Einladung.", "es", "Invitación no válida.", "pt", "Convite inválido.", "it", "Invito non valido.", "pl", "Nieprawidłowe zaproszenie.", "ru", "Недействительное приглашение.", "tr", "Geçersiz davet.", "id", "Undangan tidak valid.", "vi", "Lời mời không hợp lệ.", "th", "คำเชิญไม่ถูกต้อง",
            "zh-cn", "邀请无效。", "zh-tw", "邀請無效。", "zh-hk", "邀請無效。");
        // T("es", "guild.invite_expired") returns "Invitación no encontrada o caducada.".
        Add(t, "guild.invite_expired",
            "en", "Invite not found or expired.", "fr", "Invitation introuvable ou expirée.", "de", "Einladung nicht gefunden oder abgelaufen.", "es", "Invitación no encontrada o caducada.", "pt", "O convite não foi encontrado ou expirou.", "it", "Invito non trovato o scaduto.", "pl", "Zaproszenie nie zostało znalezione lub wygasło.", "ru", "Приглашение не найдено или срок его действия истек.", "tr", "Davet bulunamadı veya süresi dolmuş.", "id", "Undangan tidak ditemukan atau habis masa berlakunya.", "vi", "Không tìm thấy lời mời hoặc đã hết hạn.", "th", "ไม่พบคำเชิญหรือหมดอายุ",
            "zh-cn", "未找到邀请或邀请已过期。", "zh-tw", "未找到邀請或邀請已過期。", "zh-hk", "未找到邀請或邀請已過期。");
        // A plain entry; an unmatched language code such as "nl" falls back to "Guild no longer
        // exists.".
        Add(t, "guild.gone",
            "en", "Guild no longer exists.", "fr", "La guilde n'existe plus.", "de", "Gilde existiert nicht mehr.", "es", "El gremio ya no existe.", "pt", "A guilda não existe mais.", "it", "La Gilda non esiste più.", "pl", "Gildia już nie istnieje.", "ru", "Гильдии больше не существует.", "tr", "Lonca artık mevcut değil.", "id", "Persekutuan sudah tidak ada lagi.", "vi", "Bang hội không còn tồn tại nữa.", "th", "ไม่มีกิลด์อีกต่อไป",
            "zh-cn", "公会已不复存在。", "zh-tw", "公會已不復存在。", "zh-hk", "公會已不復存在。");
        // No format item; with lang "ru" it returns "Не удалось вступить в гильдию.".
        Add(t, "guild.join_fail",
            "en", "Could not join guild.", "fr", "Impossible de rejoindre la guilde.", "de", "Konnte der Gilde nicht beitreten.", "es", "No se pudo unir al gremio.", "pt", "Não foi possível ingressar na guilda.", "it", "Impossibile unirsi alla gilda.", "pl", "Nie udało się dołączyć do gildii.", "ru", "Не удалось вступить в гильдию.", "tr", "Loncaya katılamadım.", "id", "Tidak dapat bergabung dengan guild.", "vi", "Không thể tham gia bang hội.", "th", "ไม่สามารถเข้าร่วมกิลด์ได้",
            "zh-cn", "无法加入公会。", "zh-tw", "無法加入公會。", "zh-hk", "無法加入公會。");
        // A fixed instruction with no arguments; lang "ZH_HK" becomes "zh-hk" and returns
        // "領導者必須先轉移領導權或解散。".
        Add(t, "guild.leader_leave",
            "en", "Leader must transfer leadership or disband first.", "fr", "Le leader doit d'abord transférer le leadership ou se dissoudre.", "de", "Der Anführer muss zuerst die Führung übertragen oder sich auflösen.", "es", "El líder debe transferir el liderazgo o disolverse primero.", "pt", "O líder deve transferir a liderança ou dissolver-se primeiro.", "it", "Il leader deve prima trasferire la leadership o sciogliersi.", "pl", "Lider musi najpierw przenieść przywództwo lub rozwiązać firmę.", "ru", "Лидер должен сначала передать руководство или распуститься.", "tr", "Lider önce liderliği devretmeli ya da dağılmalıdır.", "id", "Pemimpin harus melakukan mutasi kepemimpinan atau membubarkan diri terlebih dahulu.", "vi", "Người đứng đầu phải chuyển giao quyền lãnh đạo hoặc giải tán trước.", "th", "ผู้นำจะต้องโอนความเป็นผู้นำหรือยุบวงก่อน",
            "zh-cn", "领导者必须先转移领导权或解散。", "zh-tw", "領導者必須先轉移領導權或解散。", "zh-hk", "領導者必須先轉移領導權或解散。");
        // The zh-tw and zh-hk values use "--" as typed; T returns them unchanged.
        Add(t, "guild.kick_self",
            "en", "Cannot kick yourself - leave instead.", "fr", "Vous ne pouvez pas vous donner un coup de pied - partez à la place.", "de", "Ich kann mich nicht selbst treten - geh stattdessen.", "es", "No puedes patearte a ti mismo, mejor vete.", "pt", "Não pode se chutar - vá embora.", "it", "Non puoi prenderti a calci: vattene invece.", "pl", "Nie możesz się kopnąć - zamiast tego odejdź.", "ru", "Не можете себя ударить - уходите.", "tr", "Kendini tekmeleyemezsin; onun yerine ayrıl.", "id", "Tidak bisa menendang diri sendiri - pergi saja.", "vi", "Không thể tự đá mình - thay vào đó hãy rời đi.", "th", "เตะตัวเองไม่ได้ - ออกไปแทน",
            "zh-cn", "不能踢自己--而是离开。", "zh-tw", "不能踢自己--而是離開。", "zh-hk", "不能踢自己--而是離開。");
        // With lang "fr" the result is "Aucune autorisation de donner un coup de pied.".
        Add(t, "guild.no_kick_perm",
            "en", "No permission to kick.", "fr", "Aucune autorisation de donner un coup de pied.", "de", "Keine Erlaubnis zum Treten.", "es", "Sin permiso para patear.", "pt", "Sem permissão para chutar.", "it", "Nessun permesso per calciare.", "pl", "Brak pozwolenia na kopnięcie.", "ru", "Нет разрешения пинать.", "tr", "Tekme atma izni yok.", "id", "Tidak ada izin untuk menendang.", "vi", "Không được phép đá.", "th", "ไม่ได้รับอนุญาตให้เตะ",
            "zh-cn", "没有允许踢。", "zh-tw", "沒有允許踢。", "zh-hk", "沒有允許踢。");
        // A plain entry; zh-cn and zh-tw hold different texts here, so "zh" and "zh-hant" callers
        // get different strings.
        Add(t, "guild.not_member",
            "en", "Player is not in your guild.", "fr", "Le joueur n'est pas dans votre guilde.", "de", "Der Spieler ist nicht in deiner Gilde.", "es", "El jugador no está en tu gremio.", "pt", "O jogador não está na sua guilda.", "it", "Il giocatore non fa parte della tua gilda.", "pl", "Gracz nie jest w Twojej gildii.", "ru", "Игрок не в вашей гильдии.", "tr", "Oyuncu loncanızda değil.", "id", "Pemain tidak ada di guild Anda.", "vi", "Người chơi không ở trong bang hội của bạn.", "th", "ผู้เล่นไม่ได้อยู่ในกิลด์ของคุณ",
            "zh-cn", "玩家不在您的公会中。", "zh-tw", "玩家不在您的公會。", "zh-hk", "玩家不在您的公會。");
        // No placeholder for the member's name; arguments passed with this key are ignored by
        // string.Format.
        Add(t, "guild.cannot_kick",
            "en", "Cannot kick this member.", "fr", "Impossible d'expulser ce membre.", "de", "Dieses Mitglied kann nicht gekickt werden.", "es", "No puedo expulsar a este miembro.", "pt", "Não é possível expulsar este membro.", "it", "Impossibile espellere questo membro.", "pl", "Nie można wyrzucić tego członka.", "ru", "Невозможно выгнать этого участника.", "tr", "Bu üye atılamaz.", "id", "Tidak dapat menendang anggota ini.", "vi", "Không thể đá thành viên này.", "th", "ไม่สามารถเตะสมาชิกรายนี้ได้",
            "zh-cn", "无法踢该成员。", "zh-tw", "無法踢該成員。", "zh-hk", "無法踢該成員。");
        // T("tr", "guild.kicked") returns "Loncadan atıldın."; "tr-tr" falls back to "You were
        // kicked from the guild.".
        Add(t, "guild.kicked",
            "en", "You were kicked from the guild.", "fr", "Tu as ete expulse de la guilde.", "de", "Du wurdest aus der Gilde geworfen.", "es", "Te expulsaron del gremio.", "pt", "Você foi expulso da guilda.", "it", "Sei stato espulso dalla gilda.", "pl", "Zostałeś wyrzucony z gildii.", "ru", "Вас исключили из гильдии.", "tr", "Loncadan atıldın.", "id", "Anda dikeluarkan dari guild.", "vi", "Bạn đã bị đuổi khỏi bang hội.", "th", "คุณถูกไล่ออกจากกิลด์",
            "zh-cn", "你被踢出了公会。", "zh-tw", "你被踢出了公會。", "zh-hk", "你被踢出了公會。");
        // The role names Member and Officer are written into each text, not passed as arguments,
        // so T needs none for this key.
        Add(t, "guild.invalid_role",
            "en", "Invalid role (Member or Officer only).", "fr", "Rôle invalide (membre ou dirigeant uniquement).", "de", "Ungültige Rolle (nur Mitglied oder Offizier).", "es", "Rol no válido (solo miembro u oficial).", "pt", "Função inválida (somente membro ou diretor).", "it", "Ruolo non valido (solo membro o funzionario).", "pl", "Nieprawidłowa rola (tylko członek lub urzędnik).", "ru", "Недопустимая роль (только участник или должностное лицо).", "tr", "Geçersiz rol (Yalnızca Üye veya Görevli).", "id", "Peran tidak valid (hanya Anggota atau Pejabat).", "vi", "Vai trò không hợp lệ (chỉ Thành viên hoặc Cán bộ).", "th", "บทบาทไม่ถูกต้อง (สมาชิกหรือเจ้าหน้าที่เท่านั้น)",
            "zh-cn", "角色无效（仅限会员或官员）。", "zh-tw", "角色無效（僅限會員或官員）。", "zh-hk", "角色無效（僅限會員或官員）。");
        // With lang "de" the result is "Keine Berechtigung zum Rollenwechsel.".
        Add(t, "guild.no_role_perm",
            "en", "No permission to change roles.", "fr", "Aucune autorisation pour changer de rôle.", "de", "Keine Berechtigung zum Rollenwechsel.", "es", "No hay permiso para cambiar roles.", "pt", "Sem permissão para alterar funções.", "it", "Nessun permesso per cambiare ruolo.", "pl", "Brak pozwolenia na zmianę ról.", "ru", "Нет разрешения на смену ролей.", "tr", "Rolleri değiştirme izni yok.", "id", "Tidak ada izin untuk mengubah peran.", "vi", "Không có quyền thay đổi vai trò.", "th", "ไม่มีการอนุญาตให้เปลี่ยนบทบาท",
            "zh-cn", "没有更改角色的权限。", "zh-tw", "沒有更改角色的權限。", "zh-hk", "沒有更改角色的權限。");
        // Separate from guild.cannot_change_own_role; both are plain patterns with no format
        // items.
        Add(t, "guild.cannot_change_leader_role",
            "en", "Cannot change the leader's role - transfer leadership.", "fr", "Impossible de changer le rôle du leader - transférer le leadership.", "de", "Die Rolle des Leiters kann nicht geändert werden - Führung übertragen.", "es", "No se puede cambiar el papel del líder: transferir el liderazgo.", "pt", "Não é possível mudar o papel do líder - transferir a liderança.", "it", "Impossibile modificare il ruolo del leader: trasferire la leadership.", "pl", "Nie można zmienić roli lidera - przenieść przywództwo.", "ru", "Не можете изменить роль лидера - передайте лидерство.", "tr", "Liderin rolü değiştirilemez; liderliği aktarın.", "id", "Tidak dapat mengubah peran pemimpin - mentransfer kepemimpinan.", "vi", "Không thể thay đổi vai trò của người lãnh đạo - chuyển giao quyền lãnh đạo.", "th", "ไม่สามารถเปลี่ยนบทบาทของผู้นำได้ - โอนความเป็นผู้นำ",
            "zh-cn", "无法改变领导者的角色--转移领导权。", "zh-tw", "無法改變領導者的角色－轉移領導權。", "zh-hk", "無法改變領導者的角色－轉移領導權。");
        // lang "pt-br" maps to "pt" and returns "Não é possível mudar sua própria função.".
        Add(t, "guild.cannot_change_own_role",
            "en", "Cannot change your own role.", "fr", "Vous ne pouvez pas changer votre propre rôle.", "de", "Die eigene Rolle kann nicht geändert werden.", "es", "No puedes cambiar tu propio rol.", "pt", "Não é possível mudar sua própria função.", "it", "Non puoi cambiare il tuo ruolo.", "pl", "Nie możesz zmienić swojej roli.", "ru", "Невозможно изменить свою роль.", "tr", "Kendi rolünüzü değiştiremezsiniz.", "id", "Tidak dapat mengubah peran Anda sendiri.", "vi", "Không thể thay đổi vai trò của chính bạn.", "th", "ไม่สามารถเปลี่ยนบทบาทของตนเองได้",
            "zh-cn", "无法改变自己的角色。", "zh-tw", "無法改變自己的角色。", "zh-hk", "無法改變自己的角色。");
        // "MOTD" appears as literal text in every column of this entry; T does no substitution on
        // it.
        Add(t, "guild.no_motd_perm",
            "en", "No permission to set MOTD.", "fr", "Aucune autorisation pour définir MOTD.", "de", "Keine Berechtigung zum Festlegen von MOTD.", "es", "No hay permiso para configurar MOTD.", "pt", "Nenhuma permissão para definir MOTD.", "it", "Nessuna autorizzazione per impostare MOTD.", "pl", "Brak uprawnień do ustawienia MOTD.", "ru", "Нет разрешения на установку MOTD.", "tr", "MOTD'yi ayarlama izni yok.", "id", "Tidak ada izin untuk mengatur MOTD.", "vi", "Không có quyền đặt MOTD.", "th", "ไม่ได้รับอนุญาตให้ตั้งค่า MOTD",
            "zh-cn", "无权设置 MOTD。", "zh-tw", "無權設定 MOTD。", "zh-hk", "無權設定 MOTD。");
        // No format item; with lang "id" the result is "Hanya pemimpin yang bisa bubar.".
        Add(t, "guild.only_leader_disband",
            "en", "Only the leader can disband.", "fr", "Seul le leader peut se dissoudre.", "de", "Nur der Anführer kann sich auflösen.", "es", "Sólo el líder puede disolverse.", "pt", "Somente o líder pode dissolver-se.", "it", "Solo il leader può sciogliersi.", "pl", "Tylko lider może rozwiązać.", "ru", "Распустить может только лидер.", "tr", "Yalnızca lider dağılabilir.", "id", "Hanya pemimpin yang bisa bubar.", "vi", "Chỉ có người lãnh đạo mới có thể giải tán.", "th", "มีเพียงผู้นำเท่านั้นที่สามารถยุบวงได้",
            "zh-cn", "只有领导才能解散。", "zh-tw", "只有領導才能解散。", "zh-hk", "只有領導才能解散。");
        // A plain failure message; an unmatched code returns "Could not disband guild.".
        Add(t, "guild.disband_fail",
            "en", "Could not disband guild.", "fr", "Impossible de dissoudre la guilde.", "de", "Die Gilde konnte nicht aufgelöst werden.", "es", "No se pudo disolver el gremio.", "pt", "Não foi possível dissolver a guilda.", "it", "Impossibile sciogliere la gilda.", "pl", "Nie udało się rozwiązać gildii.", "ru", "Не удалось распустить гильдию.", "tr", "Lonca dağıtılamadı.", "id", "Tidak dapat membubarkan guild.", "vi", "Không thể giải tán bang hội.", "th", "ไม่สามารถยุบกิลด์ได้",
            "zh-cn", "无法解散公会。", "zh-tw", "無法解散公會。", "zh-hk", "無法解散公會。");
        // T("it", "guild.only_leader_transfer") returns "Solo il leader può trasferire la
        // leadership.".
        Add(t, "guild.only_leader_transfer",
            "en", "Only the leader can transfer leadership.", "fr", "Seul le leader peut transférer le leadership.", "de", "Nur der Leiter kann die Führung übertragen.", "es", "Sólo el líder puede transferir el liderazgo.", "pt", "Somente o líder pode transferir a liderança.", "it", "Solo il leader può trasferire la leadership.", "pl", "Tylko lider może przenieść przywództwo.", "ru", "Только лидер может передавать лидерство.", "tr", "Yalnızca lider liderliği aktarabilir.", "id", "Hanya pemimpin yang dapat mentransfer kepemimpinan.", "vi", "Chỉ có người lãnh đạo mới có thể chuyển giao quyền lãnh đạo.", "th", "มีเพียงผู้นำเท่านั้นที่สามารถถ่ายโอนความเป็นผู้นำได้",
            "zh-cn", "只有领导者才能转移领导权。", "zh-tw", "只有領導者才能轉移領導權。", "zh-hk", "只有領導者才能轉移領導權。");
        // The last entry. Since the indexer in Add overwrites, an Add with the same key placed
        // after this one would replace it entirely.
        Add(t, "guild.already_leader",
            "en", "Already leader.", "fr", "Déjà leader.", "de", "Bereits Anführer.", "es", "Ya líder.", "pt", "Já líder.", "it", "Già leader.", "pl", "Już lider.", "ru", "Уже лидер.", "tr", "Zaten lider.", "id", "Sudah menjadi pemimpin.", "vi", "Đã lãnh đạo rồi.", "th", "เป็นผู้นำแล้ว.",
            "zh-cn", "已经是领导了。", "zh-tw", "已經是領導了。", "zh-hk", "已經是領導了。");

        // Returns the table with one inner dictionary per distinct key; a key added twice keeps
        // only the texts from its last Add.
        return t;
    }

    /// <summary>
    /// Receives the outer table, the key, and a flat run of alternating language code and text,
    /// such as "en", "...", "fr", "...", which params packs into one string array.
    /// </summary>
    static void Add(Dictionary<string, Dictionary<string, string>> t, string key,
        params string[] pairs)
    {
        // The inner dictionary is ordinal too, so language codes here must be lowercase and
        // hyphenated to match NormalizeLang's output; a column registered as "zh-CN" would never
        // be found.
        var langs = new Dictionary<string, string>(StringComparer.Ordinal);
        // Steps two at a time and stops when no partner remains. With 5 elements, i=0 and i=2
        // store pairs, and at i=4 the check 5 < 5 fails, dropping the last element. The indexer
        // lets a repeated code overwrite its earlier text.
        for (int i = 0; i + 1 < pairs.Length; i += 2) langs[pairs[i]] = pairs[i + 1];
        // Assignment replaces any previous entry for the key wholesale; languages from an earlier
        // Add with the same key are not merged in.
        t[key] = langs;
    }

    /// <summary>
    /// This initializer builds the table once, during type initialization, before T's first lookup.
    /// If Build threw, later use of the class would fail with TypeInitializationException. readonly
    /// fixes only the reference; no code in the class changes the dictionaries afterwards.
    /// </summary>
    static readonly Dictionary<string, Dictionary<string, string>> Table = Build();
}
