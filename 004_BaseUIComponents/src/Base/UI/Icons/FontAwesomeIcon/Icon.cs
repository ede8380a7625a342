/*
 * Lists the icon choices, with None first for no icon. No explicit numbers are assigned, so each
 * value is its position in the list, and inserting a member shifts every member after it.
 */
namespace Base.UI.Icons.FontAwesomeIcon;

public enum Icon { None, At, Circle, Facebook, Twitter, Save, Times, TimesCircle, Plus, FileText, ShoppingBag, ShoppingCart, Search, ArrowLeft, ArrowRight, MoneyCheck, Key, Archive, Recycle, UserTimes, Play, PaperPlane, List, UserFriends, Cogs, ShareAlternative, MobileAlternative, Question, QuestionCircle, SignOutAlternative, Info, InfoCircle, Socks, Phone, MapMarkerAlternate, BirthdayCake, Eraser, Tags, Sort, Rotate, Eye, Gift, Undo, UserEdit, Lock, Unlock, Comment, Edit, ExternalLinkAlternative, Trash, Bolt, HandHolding, Frown, UserMinus, User, Bookmark, ThumbsUp, ThumbsDown, Language, CheckCircle, ExclamationCircle, ExclamationTriangle, House, WandSparkles, Users, Tools, ListUl, Pencil, StoreAlt, Check, Cog, Envelope, ClipboardList, CartArrowDown, CartXmark, FileDownload, UserSlash, Globe }
