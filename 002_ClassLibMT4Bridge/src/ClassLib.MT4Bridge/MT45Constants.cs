namespace ClassLib.MT4Bridge
{
    /// <summary>
    /// The values are 1, 2 and 4, but the enum has no [Flags] attribute, so ToString of a combined
    /// value prints a bare number.
    /// </summary>
    public enum ENUM_PROGRAM_TYPE
    {
        PROGRAM_SCRIPT = 1, // Скрипт
        PROGRAM_EXPERT = 2, // Советник
        PROGRAM_INDICATOR = 4, // Индикатор
    };

    /// <summary>
    /// Values pack blue in the high byte and red in the low byte: clrRed is 255 (0x0000FF) and
    /// clrBlue is 16711680 (0xFF0000). Every hex literal below has equal red and blue bytes, so it
    /// reads the same in either byte order. A new hex entry with unequal bytes would need them
    /// swapped.
    /// </summary>
    public enum MQLColor
    {
        /// <summary>
        /// CLR_NONE and clrNONE share -1. Either name parses, but ToString or Enum.GetName may
        /// return either one, so don't compare colour names as text.
        /// </summary>
        CLR_NONE = -1,
        clrNONE = -1,
        /// <summary>
        /// Zero is clrBlack, so an unset MQLColor field means black, not "no colour". Assign
        /// clrNONE explicitly when no colour is meant.
        /// </summary>
        clrBlack = 0,
        clrDarkGreen = 25600,
        clrDarkSlateGray = 5197615,
        clrOlive = 32896,
        clrGreen = 0x008000,
        clrTeal = 8421376,
        clrNavy = 8388608,
        clrPurple = 0x800080,
        clrMaroon = 128,
        clrIndigo = 8519755,
        clrMidnightBlue = 7346457,
        clrDarkBlue = 9109504,
        clrDarkOliveGreen = 3107669,
        clrSaddleBrown = 1262987,
        clrForestGreen = 0x228B22,
        clrOliveDrab = 2330219,
        clrSeaGreen = 5737262,
        clrDarkGoldenrod = 755384,
        clrDarkSlateBlue = 9125192,
        clrSienna = 2970272,
        clrMediumBlue = 13434880,
        clrBrown = 2763429,
        clrDarkTurquoise = 13749760,
        clrDimGray = 0x696969,
        clrLightSeaGreen = 11186720,
        clrDarkViolet = 13828244,
        clrFireBrick = 2237106,
        clrMediumVioletRed = 8721863,
        clrMediumSeaGreen = 7451452,
        clrChocolate = 1993170,
        clrCrimson = 3937500,
        clrSteelBlue = 11829830,
        clrGoldenrod = 2139610,
        clrMediumSpringGreen = 10156544,
        clrLawnGreen = 64636,
        clrCadetBlue = 10526303,
        clrDarkOrchid = 13382297,
        clrYellowGreen = 3329434,
        clrLimeGreen = 0x32CD32,
        clrOrangeRed = 17919,
        clrDarkOrange = 36095,
        clrOrange = 42495,
        clrGold = 55295,
        clrYellow = 65535,
        clrChartreuse = 65407,
        clrLime = 0x00FF00,
        clrSpringGreen = 8388352,
        clrAqua = 16776960,
        clrDeepSkyBlue = 16760576,
        clrBlue = 16711680,
        clrMagenta = 0xFF00FF,
        clrRed = 255,
        clrGray = 0x808080,
        clrSlateGray = 9470064,
        clrPeru = 4163021,
        clrBlueViolet = 14822282,
        clrLightSlateGray = 10061943,
        clrDeepPink = 9639167,
        clrMediumTurquoise = 13422920,
        clrDodgerBlue = 16748574,
        clrTurquoise = 13688896,
        clrRoyalBlue = 14772545,
        clrSlateBlue = 13458026,
        clrDarkKhaki = 7059389,
        clrIndianRed = 6053069,
        clrMediumOrchid = 13850042,
        clrGreenYellow = 3145645,
        clrMediumAquamarine = 11193702,
        clrDarkSeaGreen = 0x8FBC8F,
        clrTomato = 4678655,
        clrRosyBrown = 9408444,
        clrOrchid = 14053594,
        clrMediumPurple = 14381203,
        clrPaleVioletRed = 9662683,
        clrCoral = 5275647,
        clrCornflowerBlue = 15570276,
        clrDarkGray = 0xA9A9A9,
        clrSandyBrown = 6333684,
        clrMediumSlateBlue = 15624315,
        clrTan = 9221330,
        clrDarkSalmon = 8034025,
        clrBurlyWood = 8894686,
        clrHotPink = 11823615,
        clrSalmon = 7504122,
        clrViolet = 0xEE82EE,
        clrLightCoral = 8421616,
        clrSkyBlue = 15453831,
        clrLightSalmon = 8036607,
        clrPlum = 0xDDA0DD,
        clrKhaki = 9234160,
        clrLightGreen = 0x90EE90,
        clrAquamarine = 13959039,
        clrSilver = 0xC0C0C0,
        clrLightSkyBlue = 16436871,
        clrLightSteelBlue = 14599344,
        clrLightBlue = 15128749,
        clrPaleGreen = 0x98FB98,
        clrThistle = 0xD8BFD8,
        clrPowderBlue = 15130800,
        clrPaleGoldenrod = 11200750,
        clrPaleTurquoise = 15658671,
        clrLightGray = 0xD3D3D3,
        clrWheat = 11788021,
        clrNavajoWhite = 11394815,
        clrMoccasin = 11920639,
        clrLightPink = 12695295,
        clrGainsboro = 0xDCDCDC,
        clrPeachPuff = 12180223,
        clrPink = 13353215,
        clrBisque = 12903679,
        clrLightGoldenrod = 13826810,
        clrBlanchedAlmond = 13495295,
        clrLemonChiffon = 13499135,
        clrBeige = 14480885,
        clrAntiqueWhite = 14150650,
        clrPapayaWhip = 14020607,
        clrCornsilk = 14481663,
        clrLightYellow = 14745599,
        clrLightCyan = 16777184,
        clrLinen = 15134970,
        clrLavender = 16443110,
        clrMistyRose = 14804223,
        clrOldLace = 15136253,
        clrWhiteSmoke = 0xF5F5F5,
        clrSeashell = 15660543,
        clrIvory = 15794175,
        clrHoneydew = 0xF0FFF0,
        clrAliceBlue = 16775408,
        clrLavenderBlush = 16118015,
        clrMintCream = 16449525,
        clrSnow = 16448255,
        clrWhite = 0xFFFFFF
    };

    public enum ENUM_TERMINAL_INFO_DOUBLE
    {
        TERMINAL_COMMUNITY_BALANCE = 25, // Баланс на аккаунте сообщества
    }

    /// <summary>
    /// TERMINAL_LANGUAGE is listed first but holds 13. The members are keyed by explicit number,
    /// not position.
    /// </summary>
    public enum ENUM_TERMINAL_INFO_STRING
    {
        TERMINAL_LANGUAGE = 13, // Язык терминала
        TERMINAL_COMPANY = 0, // Компания, которая владеет терминалом
        TERMINAL_NAME = 1, // Имя терминала
        TERMINAL_PATH = 2, // Папка, из которой запущен терминал
        TERMINAL_DATA_PATH = 3, // Папка достаточная для хранения данных терминала.
        TERMINAL_COMMONDATA_PATH = 4, // Общая для всех терминалов папка, из которой запущен терминал
    }

    /// <summary>
    /// An unset value is DEMO (0), so a missing mode reads as a demo account.
    /// </summary>
    public enum ENUM_ACCOUNT_TRADE_MODE
    {
        ACCOUNT_TRADE_MODE_DEMO = 0, // Демо-аккаунт
        ACCOUNT_TRADE_MODE_CONTEST = 1, // Конкурсный аккаунт
        ACCOUNT_TRADE_MODE_REAL = 2, // Реальный аккаунт
    }

    public enum ENUM_ACCOUNT_STOPOUT_MODE
    {
        ACCOUNT_STOPOUT_MODE_PERCENT = 0, // Расчет по уровню маржи в процентах
        ACCOUNT_STOPOUT_MODE_MONEY = 1, // Расчет по равномерности средств
    }

    /// <summary>
    /// An unset value is MODE_SMA (0).
    /// </summary>
    public enum ENUM_MA_METHOD
    {
        MODE_SMA = 0, // Простое усреднение
        MODE_EMA = 1, // Экспоненциальное усреднение
        MODE_SMMA = 2, // Сглаженное усреднение
        MODE_LWMA = 3, // Линейно-взвешенное усреднение
    }

    public enum ENUM_STO_PRICE
    {
        STO_LOWHIGH = 0, // Для стохастика использовать значения High/Low
        STO_CLOSECLOSE = 1, // Для стохастика использовать значения Close/Close
    }

    public enum ENUM_MQL_INFO_INTEGER
    {
        MQL_CODEPAGE = 15, // Код страницы символов для текущей mql5-программы
        MQL_PROGRAM_TYPE = 2, // Тип mql-программы
        MQL_DLLS_ALLOWED = 3, // Разрешение на использование библиотек
        MQL_TRADE_ALLOWED = 4, // Разрешение на торговлю
        MQL_SIGNALS_ALLOWED = 14, // Разрешено использование торговых сигналов.
        MQL_DEBUG = 5, // Программа запущена в режиме отладки
        MQL_PROFILER = 10, // Программа запущена в режиме профилирования
        MQL_TESTER = 6, // Программа запущена в тестере стратегий
        MQL_OPTIMIZATION = 7, // Программа запущена в режиме оптимизации
        MQL_VISUAL_MODE = 8, // Программа запущена в визуальном режиме тестирования
        MQL_LICENSE_TYPE = 9, // Режим лицензирования программы
    }

    public enum ENUM_MQL_INFO_STRING
    {
        MQL_PROGRAM_NAME = 0, // Имя mql-программы
        MQL_PROGRAM_PATH = 1, // Директория, где расположена mql-программа
    };

    /// <summary>
    /// An unset value is LICENSE_FREE (0).
    /// </summary>
    public enum ENUM_LICENSE_TYPE
    {
        LICENSE_FREE = 0,
        LICENSE_DEMO = 1,
        LICENSE_FULL = 2,
        LICENSE_TIME = 3,
    }

    public enum ENUM_SYMBOL_INFO_DOUBLE
    {
        SYMBOL_BID = 1, // Цена Bid текущего тика
        SYMBOL_ASK = 4, // Цена Ask текущего тика
        SYMBOL_POINT = 16, // Размер пункта
        SYMBOL_TRADE_TICK_VALUE = 26, // Вычисленная величина тика
        SYMBOL_TRADE_TICK_SIZE = 27, // Минимальное изменение цены
        SYMBOL_TRADE_CONTRACT_SIZE = 28, // Размер торгового контракта
        SYMBOL_VOLUME_MIN = 34, // Минимальный объем для заключения сделки
        SYMBOL_VOLUME_MAX = 35, // Максимальный объем для заключения сделки
        SYMBOL_VOLUME_STEP = 36, // Минимальный шаг изменения объема для заключения сделки
        SYMBOL_SWAP_LONG = 38, // Величина свопа на покупку
        SYMBOL_SWAP_SHORT = 39, // Величина свопа на продажу
        SYMBOL_MARGIN_INITIAL = 42, // Величина начальной маржи в валюте депозита
        SYMBOL_MARGIN_MAINTENANCE = 43, // Величина поддерживающей маржи в валюте депозита
    };

    public enum ENUM_SYMBOL_INFO_STRING
    {
        SYMBOL_CURRENCY_BASE = 22, // Наименование базовой валюты символа
        SYMBOL_CURRENCY_PROFIT = 23, // Наименование валюты прибыли
        SYMBOL_CURRENCY_MARGIN = 24, // Наименование валюты счета
        SYMBOL_DESCRIPTION = 20, // Описание символа
        SYMBOL_PATH = 21, // Путь в дереве символов
    }

    /// <summary>
    /// Numbers repeat across these info enums. ACCOUNT_MARGIN_SO_MODE here and
    /// ACCOUNT_MARGIN_SO_CALL in ENUM_ACCOUNT_INFO_DOUBLE are both 44. A raw number is only
    /// meaningful together with its enum type.
    /// </summary>
    public enum ENUM_ACCOUNT_INFO_INTEGER
    {
        ACCOUNT_LOGIN = 0, // Номер счета
        ACCOUNT_TRADE_MODE = 32, // Вид торгового счета
        ACCOUNT_LEVERAGE = 35, // Размер предоставленного плеча
        ACCOUNT_LIMIT_ORDERS = 47, // Максимально допустимое количество активных ордеров
        ACCOUNT_MARGIN_SO_MODE = 44, // Способ расчета минимально допустимой ниже которой проводится принудительное закрытие самых убыточных позиций
        ACCOUNT_TRADE_ALLOWED = 33, // Разрешена ли торговля на данном счете
        ACCOUNT_TRADE_EXPERT = 34, // Разрешена ли торговля автоматизированным торговым системам (ТС) на данном счете
    }

    public enum ENUM_ACCOUNT_INFO_STRING
    {
        ACCOUNT_NAME = 1, // Имя клиента
        ACCOUNT_SERVER = 3, // Торговый сервер
        ACCOUNT_CURRENCY = 36, // Валюта депозита
        ACCOUNT_COMPANY = 2, // Торговая компания, работающая над данным счетом
    }

    /// <summary>
    /// The members are not in value order: CLOSEONLY is 1 and FULL is 2. The number carries the
    /// meaning, so members may be reordered but not renumbered. An unset value is DISABLED.
    /// </summary>
    public enum ENUM_SYMBOL_TRADE_MODE
    {
        SYMBOL_TRADE_MODE_DISABLED = 0,
        SYMBOL_TRADE_MODE_LONGONLY = 3,
        SYMBOL_TRADE_MODE_SHORTONLY = 4,
        SYMBOL_TRADE_MODE_CLOSEONLY = 1,
        SYMBOL_TRADE_MODE_FULL = 2,
    }

    /// <summary>
    /// This is the only enum here with implicit values: 0, 1, 2, 3 in declaration order. Inserting
    /// or reordering members renumbers everything after the change.
    /// </summary>
    public enum ENUM_SYMBOL_TRADE_EXECUTION
    {
        SYMBOL_TRADE_EXECUTION_REQUEST = 0,
        SYMBOL_TRADE_EXECUTION_INSTANT,
        SYMBOL_TRADE_EXECUTION_MARKET,
        SYMBOL_TRADE_EXECUTION_EXCHANGE,
    }

    public enum ENUM_SYMBOL_INFO_INTEGER
    {
        SYMBOL_SELECT = 0, // Символ выбран в Market Watch
        SYMBOL_TIME = 15, // Время последней котировки
        SYMBOL_DIGITS = 17, // Количество знаков после запятой
        SYMBOL_SPREAD = 18, // Размер спреда в пунктах
        SYMBOL_TRADE_STOPS_LEVEL = 31, // Минимальный отступ стоп-ордеров в пунктах
        SYMBOL_TRADE_FREEZE_LEVEL = 32, // Дистанция заморозки торговых операций в пунктах
        SYMBOL_SPREAD_FLOAT = 41, // Признак плавающего спреда
    }

    /// <summary>
    /// ACCOUNT_MARGIN_FREE is 42, as is SYMBOL_MARGIN_INITIAL in ENUM_SYMBOL_INFO_DOUBLE. Don't
    /// cast between these enums.
    /// </summary>
    public enum ENUM_ACCOUNT_INFO_DOUBLE
    {
        ACCOUNT_BALANCE = 37, // Баланс счета
        ACCOUNT_CREDIT = 38, // Размер предоставленного кредита
        ACCOUNT_PROFIT = 39, // Размер текущей прибыли на счете
        ACCOUNT_EQUITY = 40, // Значение собственных средств на счете
        ACCOUNT_MARGIN = 41, // Размер зарезервированных залоговых средств
        ACCOUNT_MARGIN_FREE = 42, // Размер свободных средств
        ACCOUNT_MARGIN_LEVEL = 43, // Уровень залоговых средств в процентах
        ACCOUNT_MARGIN_SO_CALL = 44, // Уровень Margin Call
        ACCOUNT_MARGIN_SO_SO = 45, // Уровень Stop Out
    }

    public enum ENUM_TERMINAL_INFO_INTEGER
    {
        TERMINAL_BUILD = 5, // Номер билда терминала
        TERMINAL_CONNECTED = 6, // Наличие подключения к торговому серверу
        TERMINAL_DLLS_ALLOWED = 7, // Разрешение на использование DLL
        TERMINAL_TRADE_ALLOWED = 8, // Разрешение на торговлю
        TERMINAL_EMAIL_ENABLED = 9, // Разрешение на отправку писем
        TERMINAL_FTP_ENABLED = 10, // Разрешение на отправку отчетов по FTP
        TERMINAL_MAXBARS = 11, // Максимальное количество баров на графике
        TERMINAL_CODEPAGE = 12, // Номер кодовой страницы языка
        TERMINAL_NOTIFICATIONS_ENABLED = 26, // Разрешение на отправку уведомлений на смартфон
    }

    /// <summary>
    /// Each value is the period length in minutes: H4 = 4 × 60 = 240, D1 = 24 × 60 = 1440, W1 = 7 ×
    /// 1440 = 10080, MN1 = 30 × 1440 = 43200. PERIOD_CURRENT is 0 and is not a length, so exclude
    /// it before dividing by or multiplying with the value. It is also the default of an unset
    /// field.
    /// </summary>
    public enum ENUM_TIMEFRAMES
    {
        PERIOD_CURRENT = 0, // Текущий период
        PERIOD_M1 = 1, // 1 минута
        PERIOD_M5 = 5, // 5 минут
        PERIOD_M15 = 15, // 15 минут
        PERIOD_M30 = 30, // 30 минут
        PERIOD_H1 = 60, // 1 час
        PERIOD_H4 = 240, // 4 часа
        PERIOD_D1 = 1440, // 1 день
        PERIOD_W1 = 10080, // 1 неделя
        PERIOD_MN1 = 43200, // 1 месяц
    }

    public enum ENUM_APPLIED_PRICE
    {
        PRICE_CLOSE = 0, // Цена закрытия
        PRICE_OPEN = 1, // Цена открытия
        PRICE_HIGH = 2, // Максимальная за период цена
        PRICE_LOW = 3, // Минимальная за период цена
        PRICE_MEDIAN = 4, // Медианная цена, (high+low)/2
        /// <summary>
        /// With high 10, low 8 and close 9, the typical price is 27 / 3 = 9 and the median is 18 /
        /// 2 = 9.
        /// </summary>
        PRICE_TYPICAL = 5, // Типичная цена, (high+low+close)/3
        /// <summary>
        /// Close is counted twice. With high 10, low 8 and close 9, the result is (10 + 8 + 9 + 9)
        /// / 4 = 9.
        /// </summary>
        PRICE_WEIGHTED = 6, // Взвешенная цена закрытия, (high+low+close+close)/4
    }

    /// <summary>
    /// An unset value is MODE_TRADES (0).
    /// </summary>
    public enum OrdersSelectPool
    {
        MODE_TRADES = 0, // Открытые и отложенные ордера
        MODE_HISTORY = 1, // Закрытые и удаленные ордера
    }
}
