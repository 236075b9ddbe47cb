/// <summary>
/// Enums used across the game. None of them sets explicit values, so each member's integer is its
/// position in declaration order, and inserting or reordering members shifts every later value.
/// AchievementType starts at rank 02, so ReachedRank02 is 0 and ReachedRank20 is 18.
/// </summary>
public enum AchievementType
{
	ReachedRank02,
	ReachedRank03,
	ReachedRank04,
	ReachedRank05,
	ReachedRank06,
	ReachedRank07,
	ReachedRank08,
	ReachedRank09,
	ReachedRank10,
	ReachedRank11,
	ReachedRank12,
	ReachedRank13,
	ReachedRank14,
	ReachedRank15,
	ReachedRank16,
	ReachedRank17,
	ReachedRank18,
	ReachedRank19,
	ReachedRank20
}

public enum AnalyticEvents
{
	battle,
	refill_tank,
	assets_download_complete,
	push_notification_opened,
	alliance_accept,
	alliance_join,
	alliance_send_join_request
}

public enum Attributes
{
	armour,
	damage,
	rapidFire,
	fast,
	heavy,
	light
}

public enum AudioState
{
	Default,
	LowPass,
	HighPass,
	Reverb
}

public enum BossAnimState
{
	idle,
	walk,
	attack,
	attack_aoe,
	hit,
	random,
	death,
	attack_melee
}

public enum ButtonStyle
{
	YesNo,
	Ok,
	None
}

public enum DebuffType
{
	fireSpeed,
	movement
}

public enum CustomCategory
{
	Patterns,
	Decals
}

public enum CustomBorderColor
{
	Selected,
	Unselected,
	Locked
}

/// <summary>
/// Utils.GetUpgradeLevel reads one vehicle field for each member and returns 0 for none;
/// Utils.IsVehicleMaxed checks the other five.
/// </summary>
public enum UpgradeType
{
	firePower,
	supply,
	hull,
	engine,
	mobility,
	none
}

public enum AllianceJoinMethod
{
	normal_join,
	accepted_by_other
}

public enum ChatChannel
{
	global,
	legion,
	log
}

public enum ChatType
{
	normalChat,
	joinRequest,
	legionMatch,
	myChat,
	donation,
	delete,
	memberMovement,
	helpRequest,
	editHelpRequest,
	updateStatus,
	heartbeat
}

public enum ArmoryButtonType
{
	Buy,
	Accelerate,
	Deliver,
	MaxLevel
}

public enum CSSreen
{
	NewVersion,
	NotConnected,
	UnderMaintenance,
	DebugPopup,
	OtherLogin,
	AccountExist,
	NoSpace
}

/// <summary>
/// Two-letter codes in alphabetical order, so AE is 0, AF is 1 and ZW has the highest value.
/// </summary>
public enum CountryCode
{
	AE,
	AF,
	AG,
	AL,
	AM,
	AR,
	AS,
	AT,
	AU,
	AZ,
	BA,
	BB,
	BD,
	BE,
	BF,
	BG,
	BH,
	BM,
	BN,
	BO,
	BR,
	BS,
	BT,
	BW,
	BY,
	BZ,
	CA,
	CD,
	CH,
	CI,
	CK,
	CL,
	CM,
	CN,
	CO,
	CR,
	CU,
	CV,
	CY,
	CZ,
	DE,
	DK,
	DM,
	DO,
	EC,
	EE,
	EG,
	ES,
	ET,
	FI,
	FM,
	FR,
	GA,
	GB,
	GD,
	GE,
	GH,
	GI,
	GM,
	GN,
	GP,
	GR,
	GT,
	GU,
	GY,
	HK,
	HN,
	HR,
	HT,
	HU,
	ID,
	IE,
	IL,
	IM,
	IN,
	IQ,
	IR,
	IS,
	IT,
	JE,
	JM,
	JO,
	JP,
	KE,
	KG,
	KH,
	KR,
	KW,
	KZ,
	LA,
	LB,
	LI,
	LK,
	LR,
	LT,
	LU,
	LV,
	MA,
	MD,
	ME,
	MG,
	MK,
	ML,
	MM,
	MN,
	MO,
	MQ,
	MR,
	MT,
	MU,
	MV,
	MW,
	MX,
	MY,
	MZ,
	NA,
	NC,
	NE,
	NG,
	NI,
	NL,
	NO,
	NP,
	NZ,
	OM,
	PA,
	PE,
	PG,
	PH,
	PK,
	PL,
	PR,
	PS,
	PT,
	PY,
	QA,
	RE,
	RO,
	RS,
	RU,
	RW,
	SA,
	SC,
	SD,
	SE,
	SG,
	SI,
	SK,
	SL,
	SN,
	SO,
	SR,
	ST,
	SV,
	TG,
	TH,
	TJ,
	TN,
	TR,
	TT,
	TW,
	TZ,
	UA,
	UG,
	UN,
	US,
	UY,
	UZ,
	VC,
	VE,
	VN,
	YE,
	ZA,
	ZM,
	ZW
}
