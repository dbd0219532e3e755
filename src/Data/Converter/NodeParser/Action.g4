// The text form of a flow graph as the tables hold it: a node is its type name with its
// arguments in parentheses, e.g. SetFlagAction(flagName: "met", method: Add, value: 1).
grammar Action;

main      : action EOF ;
action    : header arguments ;
header    : NAME ('.' NAME)* ('<' header (',' header)* '>')? ;
arguments : '(' (NAME ':' value (',' NAME ':' value)*)? ')' ;
value     : action | object | array | STRING | NUMBER | NAME ;
object    : '{' (NAME ':' value (',' NAME ':' value)*)? '}' ;
array     : '[' (value (',' value)*)? ']' ;

// Names take letters beyond ASCII too, as the enum members of the tables do (area: 江湖散人).
NAME   : [a-zA-Z_\u00C0-\uFFFD] [a-zA-Z_0-9\u00C0-\uFFFD]* ;
NUMBER : '-'? [0-9]+ ('.' [0-9]+)? ([eE] [+-]? [0-9]+)? ;
STRING : '"' (~["\\] | '\\' .)* '"' ;
WS     : [ \t\r\n]+ -> skip ;
